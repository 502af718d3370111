// Stand-in for the test executive's interop API (a host program, not rebuilt): a plain named
// property tree, a sequence context and an engine, enough for the plug-in's code to run.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NationalInstruments.TestStand.Interop.API
{
    public enum PropertyOptions
    {
        PropOption_NoOptions = 0
    }

    /// <summary>
    /// A node of a named tree: a name, maybe a value (string, number or boolean) and ordered
    /// sub-properties. Array elements are sub-properties reached by offset. A lookup string is a
    /// dotted path of names; "" is the node itself. A missing property, or a value of another
    /// type, throws a COMException.
    /// </summary>
    public class PropertyObject
    {
        public const int UnknownPropertyError = -17306;
        public const int TypeMismatchError = -17308;

        private readonly List<PropertyObject> _subProperties = new List<PropertyObject>();
        private object _value;

        public PropertyObject(string name = "", object value = null)
        {
            Name = name;
            _value = value is int number ? (double)number : value;
        }

        public string Name { get; set; }

        public string GetValString(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => GetValue<string>(lookupString);

        public double GetValNumber(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => GetValue<double>(lookupString);

        public bool GetValBoolean(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => GetValue<bool>(lookupString);

        /// <summary>
        /// As the host does, a null string is stored as an empty one.
        /// </summary>
        public void SetValString(string lookupString, PropertyOptions options, string newValue) => FindOrCreate(lookupString)._value = newValue ?? "";

        public void SetValNumber(string lookupString, PropertyOptions options, double newValue) => FindOrCreate(lookupString)._value = newValue;

        public void SetValBoolean(string lookupString, PropertyOptions options, bool newValue) => FindOrCreate(lookupString)._value = newValue;

        public PropertyObject GetPropertyObject(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => Find(lookupString);

        /// <summary>
        /// Puts the object at the lookup path under the path's last name, replacing what was there.
        /// </summary>
        public void SetPropertyObject(string lookupString, PropertyOptions options, PropertyObject newValue)
        {
            var separator = lookupString.LastIndexOf('.');
            var parent = separator < 0 ? this : FindOrCreate(lookupString.Substring(0, separator));
            newValue.Name = lookupString.Substring(separator + 1);
            var index = parent._subProperties.FindIndex(p => p.Name == newValue.Name);
            if (index < 0)
            {
                parent._subProperties.Add(newValue);
            }
            else
            {
                parent._subProperties[index] = newValue;
            }
        }

        public int GetNumElements() => _subProperties.Count;

        public PropertyObject GetPropertyObjectByOffset(int arrayOffset, PropertyOptions options = PropertyOptions.PropOption_NoOptions)
        {
            if (arrayOffset < 0 || arrayOffset >= _subProperties.Count)
            {
                throw new COMException($"Array offset {arrayOffset} is out of range.", UnknownPropertyError);
            }
            return _subProperties[arrayOffset];
        }

        /// <summary>
        /// Sets the element at the offset; an offset equal to the element count appends.
        /// </summary>
        public void SetPropertyObjectByOffset(int arrayOffset, PropertyOptions options, PropertyObject newValue)
        {
            if (arrayOffset == _subProperties.Count)
            {
                _subProperties.Add(newValue);
            }
            else
            {
                GetPropertyObjectByOffset(arrayOffset);
                _subProperties[arrayOffset] = newValue;
            }
        }

        public double GetValNumberByOffset(int arrayOffset, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => GetPropertyObjectByOffset(arrayOffset).GetValue<double>("");

        public bool Exists(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions) => Walk(lookupString, false) != null;

        public string GetFormattedValue(string lookupString, PropertyOptions options = PropertyOptions.PropOption_NoOptions)
        {
            var property = Find(lookupString);
            if (property._value == null)
            {
                throw new COMException($"'{lookupString}' has no value to format.", TypeMismatchError);
            }
            return Convert.ToString(property._value);
        }

        private T GetValue<T>(string lookupString)
        {
            if (Find(lookupString)._value is T value)
            {
                return value;
            }
            throw new COMException($"'{lookupString}' does not hold a value of type {typeof(T).Name}.", TypeMismatchError);
        }

        private PropertyObject Find(string lookupString)
        {
            return Walk(lookupString, false) ?? throw new COMException($"Unknown variable or property name '{lookupString}'.", UnknownPropertyError);
        }

        private PropertyObject FindOrCreate(string lookupString) => Walk(lookupString, true);

        private PropertyObject Walk(string lookupString, bool createMissing)
        {
            var property = this;
            foreach (var name in lookupString.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = property._subProperties.Find(p => p.Name == name);
                if (next == null && createMissing)
                {
                    next = new PropertyObject(name);
                    property._subProperties.Add(next);
                }
                if (next == null)
                {
                    return null;
                }
                property = next;
            }
            return property;
        }
    }

    public class Engine
    {
        private int _modalDialogCount;

        /// <summary>
        /// What NotifyStartOfModalDialogEx reports: true tells the caller to show no dialog.
        /// </summary>
        public bool SkipModalDialogs { get; set; }

        public int NotifyStartOfModalDialogEx(SequenceContext context, out bool skipDialog)
        {
            skipDialog = SkipModalDialogs;
            return ++_modalDialogCount;
        }

        public void NotifyEndOfModalDialog(int modalId)
        {
        }
    }

    public class SequenceContext
    {
        private readonly PropertyObject _properties = new PropertyObject();

        public SequenceContext(Engine engine)
        {
            Engine = engine;
        }

        public Engine Engine { get; }

        public PropertyObject AsPropertyObject() => _properties;
    }
}
