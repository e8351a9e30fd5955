/*
 * Delegate type for functions taking one command-parameter string and returning a string.
 */
using System;
using Crestron.SimplSharp;

namespace Galladex.MXE5Api
{
	public delegate String VirtualConsoleCmdFunction(String CmdParameters);
}
