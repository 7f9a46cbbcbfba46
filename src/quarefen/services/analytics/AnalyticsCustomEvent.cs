/*
 * Base for analytics events: subclasses supply a key and a value dictionary, and ValuesWithHeader
 * merges the values of a header event with them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.services.analytics
{
    public abstract class AnalyticsCustomEvent
    {
        public abstract string                  EventKey { get; }
        public abstract Dictionary<string,object>     Values { get; }

        protected string FormatStringForFirebase(string s)
        {
            return s.Replace(' ', '_');
        }

        protected string BoolToString(bool b)
        {
            return b ? "true" : "false";
        }
        
        /// <summary>
        /// Lets callers write if (header) or if (!ae) as a null test.
        /// </summary>
        public static implicit operator bool(AnalyticsCustomEvent ae) // returns false if ae == null, else true
            => ae != null;

        public Dictionary<string, object> ValuesWithHeader(AnalyticsCustomEvent header)
            {
                if (header)
                {
                    // The event's values are added into the dictionary that header.Values returns.
                    Dictionary<string,object> dico = header.Values;
                    foreach (KeyValuePair<string,object> kv in Values)
                    {
                        // Dictionary.Add throws ArgumentException if the event repeats a key the
                        // header already holds.
                        dico.Add(kv.Key,kv.Value);
                    }

                    return dico;
                }
                else
                {
                    return Values;
                }
            }
    
        public virtual void UpdateEvent()
        {
            
        }
    }
}
