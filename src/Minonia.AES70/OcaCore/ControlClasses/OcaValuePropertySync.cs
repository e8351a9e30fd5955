using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;

namespace Minonia.AES70.OcaCore.ControlClasses
{

    /// <summary>
    /// Represents a value property for OCA devices with minimum and maximum value constraints.
    /// </summary>
    /// <typeparam name="T">The value type that inherits from <see cref="OcaValueTypeBase"/>.</typeparam>
    public class OcaValuePropertySync<T> : OcaPropertySync<T>
                    where T : OcaValueTypeBase
    {
        public virtual T MinValue { get; protected set; }
        public virtual T MaxValue { get; protected set; }

        /// <summary>
        /// OcaValuePropertySync constructor
        /// </summary>
        /// <param name="parent">owner class</param>
        /// <param name="name">string descriptor</param>
        /// <param name="defLevel">definition level</param>
        /// <param name="propertyIndex">index of this property in this property shape</param>
        /// <param name="getterMethodIndex">Getter method index</param>
        /// <param name="setterMethodIndex">Setter method index</param>
        public OcaValuePropertySync(OcaRoot parent, string name, ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1, ushort setterMethodIndex = 2)
                    : base(parent, name, defLevel, propertyIndex, getterMethodIndex, setterMethodIndex)
        {
            MinValue = (T)Activator.CreateInstance(typeof(T));
            MaxValue = (T)Activator.CreateInstance(typeof(T));
        }
        /// <summary>
        /// Decodes the parameters received from the getter response.
        /// </summary>
        /// <param name="parameters">The OCP1 parameters containing the encoded data.</param>
        protected override void DecodeParameters(Ocp1Parameters parameters)
        {
            CurrentValue.Decode(parameters.Parameters, 0);
            // A getter reply with three parameters is taken as value, minimum and maximum; with
            // any other count the limits keep their previous values.
            if (parameters.ParameterCount.Value == 3)
            {
                MinValue.Decode(parameters.Parameters, CurrentValue.EncodedSize);
                // This offset works only because min and max are the same type as the value, e.g.
                // a 4-byte float puts min at 4 and max at 8.
                MaxValue.Decode(parameters.Parameters, CurrentValue.EncodedSize * 2);
            }
            IsInitialized = true;
            OnValueChanged();
        }

        public override string ToString()
        {
            return string.Format("[{0}:{1}, Min{0}:{2}, Max{0}:{3}]", Name, CurrentValue, MinValue, MaxValue);
        }
    }

    /// <summary>
    /// Base class for OCA value properties that support minimum and maximum value synchronization.
    /// </summary>
    /// <typeparam name="T">The current value type, must inherit from <see cref="OcaValueTypeBase"/>.</typeparam>
    /// <typeparam name="TMinMax">The min/max value type, must inherit from <see cref="OcaValueTypeBase"/>.</typeparam>
    public class OcaValuePropertySync<T, TMinMax> : OcaPropertySync<T>
                            where T : OcaValueTypeBase
                            where TMinMax : OcaValueTypeBase
    {

        public virtual TMinMax MinValue { get; protected set; }
        public virtual TMinMax MaxValue { get; protected set; }

        public OcaValuePropertySync(OcaRoot parent, string name, ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1, ushort setterMethodIndex = 2)
                        : base(parent, name, defLevel, propertyIndex, getterMethodIndex, setterMethodIndex)
        {
            MinValue = (TMinMax)Activator.CreateInstance(typeof(TMinMax));
            MaxValue = (TMinMax)Activator.CreateInstance(typeof(TMinMax));
        }

        /// <summary>
        /// Decodes OCP1 parameters and updates the property state.
        /// </summary>
        /// <param name="parameters">The OCP1 parameters containing the encoded data.</param>
        protected override void DecodeParameters(Ocp1Parameters parameters)
        {
            CurrentValue.Decode(parameters.Parameters, 0);
            if (parameters.ParameterCount.Value == 3)
            {
                MinValue.Decode(parameters.Parameters, CurrentValue.EncodedSize);
                // Max starts after both value and min, e.g. a 2-byte value with 4-byte min puts
                // max at 6; min must be decoded first.
                MaxValue.Decode(parameters.Parameters, CurrentValue.EncodedSize + MinValue.EncodedSize);
            }
            IsInitialized = true;
            OnValueChanged();
        }

        public override string ToString()
        {
            return string.Format("[{0}:{1}, Min{0}:{2}, Max{0}:{3}]", Name, CurrentValue, MinValue, MaxValue);
        }
    }
}
