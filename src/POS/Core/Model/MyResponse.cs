/*
 * Two response envelopes that share a numeric code and a message. MyResponse carries its data as
 * one string-keyed object map, and MyResponseArray carries a list of such maps.
 */
using System;
using System.Collections.Generic;

namespace POS.Core.Model
{
    public class MyResponse
    {

        public int code { get; set; }

        public Dictionary<string, Object> data { get; set; }

        public string msg { get; set; }
    }

    public class MyResponseArray
    {

        public int code { get; set; }

        public List<Dictionary<string, Object>> data { get; set; }

        public string msg { get; set; }
    }
}
