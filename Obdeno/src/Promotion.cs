/*
 * Describes a promotion by id and description, with a StartDate and EndDate that nothing here
 * checks against each other.
 */
using System;
namespace Obdeno
{
    public class Promotion
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
