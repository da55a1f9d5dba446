/*
 * Treats a duty cycle and a mirek value as one composite Parameter. Construction sets the bounds
 * and values of the two child parameters, adds both to a map keyed by feature-set identifiers, and
 * subscribes to their change events, so an edit to either child re-validates the whole pair.
 * Validity, equality, clipping, validation and serialization work by iterating that map. Copy,
 * ToString and CompareTo read the two child properties directly, and CompareTo orders by duty
 * cycle first and mirek second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureTunableWhite
{
    public class DutyCyclesParameter : Parameter, IComparable
    {
        #region >> Events
        #endregion

        #region >> Fields
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so AddParameters may run only once per
        /// instance, which each constructor does exactly once.
        /// </summary>
        private readonly Dictionary<string, Parameter> _dicParameters = new Dictionary<string, Parameter>();
        #endregion

        #region >> Constructors
        public DutyCyclesParameter(byte dutyCycle, ushort mirek) : base(Strings.LocalizedText10, string.Empty)
        {
            AddParameters(dutyCycle, mirek);
        }

        /// <summary>
        /// The source's children are cloned into the properties before AddParameters runs. This
        /// makes the map and the change subscriptions point at this copy's own children, not the
        /// source's.
        /// </summary>
        public DutyCyclesParameter(DutyCyclesParameter parameter) : base(parameter.Name, string.Empty)
        {
            DutyCycle = (Parameter<byte>) parameter.DutyCycle.Clone();
            Mirek = (Parameter<ushort>) parameter.Mirek.Clone();
            AddParameters();
        }
        #endregion

        #region >> Properties
        public Parameter<byte> DutyCycle { get; } = new Parameter<byte>(FeatureSet.TunableWhite.DutyCycle, Strings.LocalizedText09) { Unit = FeatureGenericStrings.ViewModel_Percentage};
        public Parameter<ushort> Mirek { get; } = new Parameter<ushort>(FeatureSet.TunableWhite.Mirek, Strings.LocalizedText14); 
        
        /// <summary>
        /// Starts from true and ANDs each child's IsValid, so the pair is valid only when every
        /// mapped child is; after the first invalid child, &amp;&amp; skips the remaining checks.
        /// </summary>
        public override bool IsValid => ParameterMap.Values.Aggregate(true, (current, parameter) => current && parameter.IsValid);

        internal static byte MinDutyCycle => TunableWhiteDefaults.MIN_DUTY_CYCLE_VALUE;
        /// <summary>
        /// Reads the same ConstantTable entry that AddParameters uses as the mirek upper bound.
        /// </summary>
        internal static ushort MaxMirek => (ushort)ConstantTable.GetInt(7);
        internal Dictionary<string, Parameter> ParameterMap => _dicParameters;
        #endregion

        #region >> Overrides
        public override string ToString()
        {
            var strParams = string.Empty;
            // Produces one "name = value" line per child, with values in invariant culture; for
            // example, a duty cycle of 50 and a mirek of 250 give two lines, each ending in
            // Environment.NewLine.
            strParams += string.Format(DutyCycle.Name + @" = " + DutyCycle.Value.ToString(CultureInfo.InvariantCulture) + Environment.NewLine);
            strParams += string.Format(Mirek.Name + @" = " + Mirek.Value.ToString(CultureInfo.InvariantCulture) + Environment.NewLine);
            return strParams;
        }

        public override void Copy(Parameter other)
        {
            // The cast throws for null or for any other Parameter type, whereas Equals returns
            // false in those cases.
            var parameter = (DutyCyclesParameter)other;
            DutyCycle.Copy(parameter.DutyCycle);
            Mirek.Copy(parameter.Mirek);
        }

        public override object Clone()
        {
            return new DutyCyclesParameter(this);
        }

        /// <summary>
        /// For example, (50, 300) compared with (50, 250) returns 1, because the duty cycles tie
        /// and 250 &lt; 300; a non-DutyCyclesParameter argument throws at the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            var parameter = (DutyCyclesParameter)obj;
            if (DutyCycle.Value!=parameter.DutyCycle.Value)
            {
                return parameter.DutyCycle.Value < DutyCycle.Value ? 1 : -1;
            }
            if (Mirek.Value!=parameter.Mirek.Value)
            {
                return parameter.Mirek.Value< Mirek.Value? 1 : -1;
            }
            return 0;
        }

        public override bool Equals(Parameter other)
        {
            var parameter = other as DutyCyclesParameter;

            if (parameter == null) return false;

            var equal = true;
            // Every child is compared, even after a mismatch, by looking up the same key in the
            // other map; a key missing from that map would throw KeyNotFoundException.
            foreach (var kvp in ParameterMap)
            {
                equal &= kvp.Value.Equals(parameter.ParameterMap[kvp.Key]);
            }

            return equal;
        }

        public override void Clip()
        {
            foreach (var parameter in ParameterMap.Values)
            {
                parameter.Clip();
            }
            // The pair's status and message are rebuilt from the children after they are clipped.
            _status = ViewModelUtility.GetCombinedStatus(ParameterMap.Values.ToList(), ref _message);
        }

        public override void Validate()
        {
            foreach (var parameter in ParameterMap.Values)
            {
                parameter.Validate();
            }
            _status = ViewModelUtility.GetCombinedUniqueStatus(ParameterMap.Values.ToList(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            // The header carries only the readable name; each child's own serialized item follows
            // in map order.
            var serializedData = new SerializedFeatureItemData(ReadableName, string.Empty, string.Empty, null);
            foreach (var parameter in ParameterMap.Values)
            {
                serializedData.ItemValues.Add(parameter.Serialize());
            }
            return serializedData;
        }
        #endregion

        #region >> Delegates

        #endregion

        #region >> Methods

        private void AddParameters(byte dutyCycle, ushort mirek)
        {
            // Bounds are assigned before the values. The duty-cycle minimum comes from
            // TunableWhiteDefaults and the other bounds come from ConstantTable entries.
            DutyCycle.Min = MinDutyCycle;
            DutyCycle.Max = (byte)ConstantTable.GetInt(6);
            Mirek.Min = (ushort)ConstantTable.GetInt(5);
            Mirek.Max = (ushort)ConstantTable.GetInt(7);
            DutyCycle.Value = dutyCycle;
            Mirek.Value = mirek;
            AddParameters();
        }

        private void AddParameters()
        {
            ParameterMap.Add(FeatureSet.TunableWhite.DutyCycle, DutyCycle);
            ParameterMap.Add(FeatureSet.TunableWhite.Mirek, Mirek);
            foreach (var parameter in ParameterMap.Values)
            {
                // Without this subscription, the composite status would go stale when a child
                // changes on its own.
                parameter.ParameterChanged += Validate;
            }
        }

        private void Validate(object sender, ParameterChangedEventArgs parameterChangedEventArgs)
        {
            Validate();
        }
        #endregion
    }
}
