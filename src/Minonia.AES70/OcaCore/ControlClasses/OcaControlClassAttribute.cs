using System;


namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// A class attribute used to minimise the effort to extend the OCP-1 capabilites.
	/// The presence of of the OcaControlClass attribute on a class will identify the
	/// class to the OcaControlClassSearch methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class OcaControlClassAttribute : Attribute
	{
		public bool IsSealed { get; set; }
		public string PublicName { get; set; }
	}
}
