/*
 * Abstract base for manager proxies that adds one thing to OcaRoot: a fixed format for logging the
 * outcome of each remote call.
 */
using System.Runtime.CompilerServices;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	#region Class OcaManager
	public abstract class OcaManager : OcaRoot
    {
        protected OcaManager ( IOcpGateway gateway )
            : base ( gateway )
        {}

        /// <summary>
        /// A success logs "ClassName.method succeeded message" at verbose level; any other status
        /// logs a warning with the status description and drops the message. If the caller omits
        /// methodName, it is filled with the caller's member name.
        /// </summary>
        protected override void LogResponse ( OcaStatus statusCode, string message = "", [CallerMemberName] string methodName = "" )
        {
            if ( statusCode == OcaStatus.OK )
                LogVerbose ( ClassName + "." + methodName + " succeeded " + message );
            else
                LogWarning ( ClassName + "." + methodName + " failed [Reason:" + statusCode.GetDescription() + "]" );
        }
    }
	#endregion Class OcaManager
}
