/*
 * Describes a pickup location by its id, name, network and type, together with its Address.
 */
using System;
namespace Obdeno
{
    public class CollectPoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Network { get; set; }
        public string Type { get; set; }
        public Address Address { get; set; }
    }
}
