/*
 * Lists released scale readers. It scans the assembly that defines BaseACS for classes carrying
 * ACSAttribute with IsRelease set, and maps each class name to its display text.
 */
using POS.SerialPort.ACS;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace POS.SerialPort.Common
{
    public class ElectronicScaleHelper
    {
        public static Dictionary<string, string> GetAllElectronicScale() {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Assembly assembly = Assembly.GetAssembly(typeof(BaseACS));
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {

                // Inherit is true, so a subclass of a marked class is listed too, even without its
                // own attribute.
                Object[] obj = type.GetCustomAttributes(typeof(ACSAttribute), true);
                if (obj.Length > 0)
                {
                    ACSAttribute port = obj[0] as ACSAttribute;
                    if (port != null && port.IsRelease)
                    {
                        // The bare class name is the same form that ACSFactory.GetACS takes.
                        string key = type.Name;
                        // The display text is ModelName followed by ModelNumber, or by nothing
                        // when ModelNumber is null.
                        dictionary[key] = port.ModelName + (port.ModelNumber??String.Empty);
                    }
                }
            }
            return dictionary;
        }
    }
}
