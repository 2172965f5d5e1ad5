/*
 * Marks a scale reader class with a display name, an optional model number and a release flag.
 */
using System;

namespace POS.SerialPort.Common
{
   [AttributeUsage(AttributeTargets.Class)]
   public class ACSAttribute:Attribute
    {
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }

        public bool IsRelease { get; set; }
    }
}
