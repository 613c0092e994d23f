/*
 * An attribute that holds an optional string value, null until set; its ToString always returns a
 * fixed label rather than that value.
 */
using System;
using System.ComponentModel;

namespace ZalteVan.Controllers.Network
{
    [Localizable(false)]
    public class NetworkMethod : Attribute
    {
        string Value;

        public string StringValue
        {
            get { return Value; }
            set { Value = value; }
        }
        public NetworkMethod()
        {
            Value = null;
        }
        public override string ToString()
        {
            return "Network Method";
        }
    }
}
