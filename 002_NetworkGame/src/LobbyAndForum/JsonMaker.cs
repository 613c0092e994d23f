/*
 * Turns values of type T into JSON text and back with JavaScriptSerializer, making a new
 * serializer on each call; Deserialize reports a bad input through its success flag instead of
 * throwing.
 */
using System;
using System.Web.Script.Serialization;
using System.Windows.Controls;

namespace NetworkGame.LobbyAndForum
{
    public class JsonMaker<T>
    {
        public string Serialize(T data)
        {
            var jss = new JavaScriptSerializer();
            string jsonString = jss.Serialize(data);
            return jsonString;
        }

        public T Deserialize(String json, out bool success)
        {
            var jss = new JavaScriptSerializer();
            // On failure the method returns default(T), which is null for classes; it catches only
            // ArgumentException, so any other exception from the serializer still reaches the
            // caller.
            T us = default(T);
            try
            {
                us = jss.Deserialize<T>(json);
                success = true;
            }
            catch (ArgumentException)
            {
                success = false;
            }
            return us;
        }
    }
}
