/*
 * Pairs a display name with a value of any type, as a struct with settable properties.
 */
using System.Windows;

using MelviRix.Data.Core;

namespace MelviRix.Monitor
{
    public struct NameValuePair<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
        public NameValuePair(string name, T v)
            : this()
        { 
            Name = name;
            Value = v;
        }
    }
}
