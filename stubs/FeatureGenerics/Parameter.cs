// Stand-in for the host's FeatureGenerics library: the parameters a view model is made of.
// A Parameter<T> validates its value against [Min, Max] whenever one of them is set, and a
// changed value raises ParameterChanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// Ordered from good to bad, so the worst of several is the largest.
    /// </summary>
    public enum ParameterStatus
    {
        Valid,
        OutOfRange,
        Error
    }

    public class ParameterChangedEventArgs : EventArgs
    {
    }

    public abstract class Parameter
    {
        #region >> Fields
        protected ParameterStatus _status = ParameterStatus.Valid;
        protected string _message = string.Empty;
        #endregion

        #region >> Constructors
        protected Parameter(string name, string readableName)
        {
            this.Name = name;
            this.ReadableName = readableName;
        }
        #endregion

        #region >> Events
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged;
        #endregion

        #region >> Properties
        public string Name { get; }
        public string ReadableName { get; }

        public ParameterStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string StatusMessage
        {
            get { return _message; }
            set { _message = value; }
        }

        public virtual bool IsValid => _status == ParameterStatus.Valid;
        #endregion

        #region >> Methods
        public abstract void Copy(Parameter other);
        public abstract object Clone();
        public abstract bool Equals(Parameter other);
        public abstract void Clip();
        public abstract void Validate();
        public abstract SerializedFeatureItemData Serialize();

        protected void OnParameterChanged()
        {
            ParameterChanged?.Invoke(this, new ParameterChangedEventArgs());
        }
        #endregion
    }

    public class Parameter<T> : Parameter where T : struct, IComparable<T>
    {
        #region >> Fields
        private T _value;
        private T _min;
        private T _max;
        #endregion

        #region >> Constructors
        public Parameter(string name, string readableName) : base(name, readableName)
        {
        }
        #endregion

        #region >> Properties
        public T Value
        {
            get { return _value; }
            set
            {
                var changed = !_value.Equals(value);
                _value = value;
                Validate();
                if (changed)
                {
                    OnParameterChanged();
                }
            }
        }

        public T Min
        {
            get { return _min; }
            set { _min = value; Validate(); }
        }

        public T Max
        {
            get { return _max; }
            set { _max = value; Validate(); }
        }

        public string Unit { get; set; } = string.Empty;
        #endregion

        #region >> Overrides
        public override void Copy(Parameter other)
        {
            var parameter = (Parameter<T>)other;
            _min = parameter.Min;
            _max = parameter.Max;
            Value = parameter.Value;
        }

        public override object Clone()
        {
            var parameter = new Parameter<T>(Name, ReadableName) { Unit = Unit };
            parameter.Copy(this);
            return parameter;
        }

        public override bool Equals(Parameter other)
        {
            var parameter = other as Parameter<T>;
            return parameter != null && _value.Equals(parameter.Value);
        }

        public override void Clip()
        {
            if (_value.CompareTo(_min) < 0)
            {
                Value = _min;
            }
            else if (_value.CompareTo(_max) > 0)
            {
                Value = _max;
            }
            else
            {
                Validate();
            }
        }

        public override void Validate()
        {
            if (_value.CompareTo(_min) < 0 || _value.CompareTo(_max) > 0)
            {
                _status = ParameterStatus.OutOfRange;
                _message = string.Format(CultureInfo.InvariantCulture, "{0} must lie between {1} and {2}.", ReadableName, _min, _max);
                return;
            }
            _status = ParameterStatus.Valid;
            _message = string.Empty;
        }

        public override SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(ReadableName, Convert.ToString(_value, CultureInfo.InvariantCulture), Unit, null);
        }
        #endregion
    }

    /// <summary>
    /// A list of parameters of one kind, such as the points of a table.
    /// </summary>
    public class ContainerParameter<T> : Parameter where T : Parameter
    {
        public ContainerParameter(string name, string readableName) : base(name, readableName)
        {
        }

        public List<T> Parameters { get; } = new List<T>();

        public override bool IsValid => Parameters.All(parameter => parameter.IsValid);

        /// <summary>
        /// Replaces the items by clones of the source's.
        /// </summary>
        public override void Copy(Parameter other)
        {
            var container = (ContainerParameter<T>)other;
            Parameters.Clear();
            Parameters.AddRange(container.Parameters.Select(parameter => (T)parameter.Clone()));
        }

        public override object Clone()
        {
            var container = new ContainerParameter<T>(Name, ReadableName);
            container.Copy(this);
            return container;
        }

        public override bool Equals(Parameter other)
        {
            var container = other as ContainerParameter<T>;
            return container != null && container.Parameters.Count == Parameters.Count
                && Parameters.Select((parameter, i) => parameter.Equals(container.Parameters[i])).All(equal => equal);
        }

        public override void Clip()
        {
            Parameters.ForEach(parameter => parameter.Clip());
            _status = ViewModelUtility.GetCombinedStatus(Parameters.Cast<Parameter>().ToList(), ref _message);
        }

        public override void Validate()
        {
            Parameters.ForEach(parameter => parameter.Validate());
            _status = ViewModelUtility.GetCombinedStatus(Parameters.Cast<Parameter>().ToList(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(ReadableName, string.Empty, string.Empty,
                Parameters.Select(parameter => parameter.Serialize()).ToList());
        }
    }

    public static class ViewModelUtility
    {
        /// <summary>
        /// The worst status of the parameters; message gets their messages, one a line.
        /// </summary>
        public static ParameterStatus GetCombinedStatus(List<Parameter> parameters, ref string message)
        {
            message = string.Join(Environment.NewLine, Messages(parameters));
            return WorstStatus(parameters);
        }

        /// <summary>
        /// As GetCombinedStatus, with each message once.
        /// </summary>
        public static ParameterStatus GetCombinedUniqueStatus(List<Parameter> parameters, ref string message)
        {
            message = string.Join(Environment.NewLine, Messages(parameters).Distinct());
            return WorstStatus(parameters);
        }

        private static ParameterStatus WorstStatus(List<Parameter> parameters)
        {
            return parameters.Select(parameter => parameter.Status).DefaultIfEmpty(ParameterStatus.Valid).Max();
        }

        private static IEnumerable<string> Messages(List<Parameter> parameters)
        {
            return parameters.Where(parameter => !parameter.IsValid).Select(parameter => parameter.StatusMessage);
        }
    }

    /// <summary>
    /// A parameter as a report shows it: readable name, value and unit, or the items it holds.
    /// </summary>
    public class SerializedFeatureItemData
    {
        public SerializedFeatureItemData(string readableName, string value, string unit, List<SerializedFeatureItemData> itemValues)
        {
            this.ReadableName = readableName;
            this.Value = value;
            this.Unit = unit;
            this.ItemValues = itemValues ?? new List<SerializedFeatureItemData>();
        }

        public string ReadableName { get; }
        public string Value { get; }
        public string Unit { get; }
        public List<SerializedFeatureItemData> ItemValues { get; }
    }
}
