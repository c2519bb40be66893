/*
 * Named analytics events that carry a string-keyed parameter map filled by chained AddParam calls.
 * The concrete AnalyticsData is what ClientAnalytics queues and forwards, and its ToString lists
 * the name followed by one line per parameter.
 */
using System.Collections.Generic;
namespace Client.Analytics
{
    public class AnalyticsData<T> where T : AnalyticsData<T>
    {
        public string Name { get; set; }
        public Dictionary<string, object> Params { get; private set; }

        public AnalyticsData(string name)
        {
            Name = name;
            Params = new Dictionary<string, object>();
        }

        /// <summary>
        /// An existing key is overwritten. Returning this cast to T lets chained calls keep the
        /// derived type.
        /// </summary>
        public T AddParam(string key, object value)
        {
            Params[key] = value;
            return (T) this;
        }
    }

    public class AnalyticsData : AnalyticsData<AnalyticsData>
    {
        public AnalyticsData(string name) : base(name)
        {
        }

        public override string ToString()
        {
            var result = "EventName: " + Name;
            foreach (var param in Params)
            {
                result = string.Format("{0}\nParamName: {1}, value: {2}", result, param.Key, param.Value.ToString());
            }

            return result;
        }
    }
}
