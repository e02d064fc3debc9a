/*
 * Holds a settable list of VideoContact items under a single property.
 */
using System.Xml.Serialization;
namespace GarreNex
{
    public class ButtonVideoContactWrapper
    {
        public System.Collections.Generic.List<VideoContact> CascadeVideoContacts { get; set; }
    }
}
