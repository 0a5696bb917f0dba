/*
 * Records an ensemble id together with the date it was created.
 */
using System;
using Akavache;
namespace Obdeno
{
    public class ProductEnsemble 
    {
        public string Id { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
