/*
 * Creates a scale reader by its class name inside the POS.SerialPort.ACS namespace, using
 * reflection.
 */
using System;

namespace POS.SerialPort.ACS
{
    public static class ACSFactory
    { 
        public static BaseACS GetACS(string acsName)
        {
            // An unknown name gives a null type, and CreateInstance then throws.
            Type type = Type.GetType(String.Format("POS.SerialPort.ACS.{0}",acsName));
            return System.Activator.CreateInstance(type) as BaseACS;
        }
    }
}
