using System;

namespace Minonia.AES70.OcaCore.ControlClasses
{ 
    /// <summary>
    /// This is a non-generic base, so actuators of any datatype can be held by one reference type.
    /// </summary>
    public abstract class OcaActuator : OcaWorker
    {
        protected OcaActuator(IOcpGateway gateway) : base(gateway)
        {
        }
    }

    /// <summary>
    /// A generic actuator.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class OcaActuator<T> : OcaActuator where T : Minonia.AES70.OcaCore.ControlDatatypes.OcaDatatypesBase
    {
        /// <summary>
        /// settingProp is created only by Init; members that use it before Init runs will see null.
        /// </summary>
        protected OcaPropertySync<T> settingProp;

        /// <summary>
        /// This reports the state of settingProp only.
        /// </summary>
        public bool IsInitialized => settingProp.IsInitialized;

        /// <summary>
        /// Easy-to-use wrapper around the IOcpGateway object's API
        /// </summary>
        public OcaActuator(IOcpGateway gateway) : base(gateway)
        {
        }        

        /// <summary>
        /// The defaults 1, 1 and 2 are the property index, getter method index and setter method
        /// index used by the setting property.
        /// </summary>
        protected virtual void Init(OcaRoot parent, ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1, ushort setterMethodIndex = 2)
        {
            settingProp = new OcaPropertySync<T>(parent,"Setting", defLevel, propertyIndex, getterMethodIndex, setterMethodIndex);
        }

        /// <summary>
        /// Occurs whenever the actuator's setting value changes.
        /// </summary>
        public event EventHandler SettingChanged
        {
            // Subscriptions are serialized on the shared OcaRoot.eventLock, the same lock the
            // raise paths use when copying delegates.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }

        /// <summary>
        /// Sets an actuator's setting property from another context.
        /// </summary>
        /// <param name="value"></param>
        public void AssignValue(T value)
        {
            // This updates the local property from outside the request path; no request is sent to
            // the device from here.
            settingProp.AssignValue(value);
        }
    }

    public abstract class OcaValueActuator<T> : OcaActuator<T> where T : Minonia.AES70.OcaCore.ControlDatatypes.OcaValueTypeBase
    {
        /// <summary>
        /// Hides the base field; Init sets both, so the inherited IsInitialized, AssignValue and
        /// SettingChanged reach it.
        /// </summary>
        protected new OcaValuePropertySync<T> settingProp;

        /// <summary>
        /// Easy-to-use wrapper around the IOcpGateway object's API
        /// </summary>
        public OcaValueActuator(IOcpGateway gateway) : base(gateway)
        {
        }
        
        protected override void Init(OcaRoot parent, ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1, ushort setterMethodIndex = 2)
        {
            base.settingProp = settingProp = new OcaValuePropertySync<T>(parent, "Setting", defLevel, propertyIndex, getterMethodIndex, setterMethodIndex);
        }
        
        /// <summary>
        /// Occurs whenever the actuator's setting value changes.
        /// </summary>
        public event EventHandler SettingChanged
        {
            // This hides the base event and forwards to settingProp.ValueChanged under the same
            // shared lock.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }
    }
}
