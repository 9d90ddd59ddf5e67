/*
 * Nested data holders: a json object wraps one response, which holds a list of data records and
 * one system record. Each constructor assigns every argument to the field of the same name, with
 * no checks, so null or empty values pass through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DrasaVan
{
    public class data
    {
        /// <summary>
        /// This is the one long field; the other ids here are int, so only this one can hold values
        /// outside the int range.
        /// </summary>
        public long id;
        public int virality_id;
        public int from_user_id;
        public string action;
        public int creation;

        public data(long id, int virality_id, int from_user_id, string action, int creation)
        {
            this.id = id;
            this.virality_id = virality_id;
            this.from_user_id = from_user_id;
            this.action = action;
            this.creation = creation;
        }
    }
    public class system
    {
        public int version;
        public float time;
        public float memory;
        public float generation;
        public string server;
        public string production;
        public string language;

        public system(int version, float time, float memory, float generation, string server, string production, string language)
        {
            this.version = version;
            this.time = time;
            this.memory = memory;
            this.generation = generation;
            this.server = server;
            this.production = production;
            this.language = language;
        }
    }

    public class response
    {
        /// <summary>
        /// The caller's list reference is stored as passed, so later changes through either
        /// reference show in both places.
        /// </summary>
        public List<data> data;
        public system system;
        public response(List<data> data, system system)
        {
            this.data = data;
            this.system = system;
        }
    }

    public class json
    {
        public response response;

        public json(response response)
        {
            this.response = response;
        }
    }
}
