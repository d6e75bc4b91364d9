/*
 * Turns exception and runtime API call events into trace log lines, sends them to the runtime API
 * handler, and then raises them again for its own subscribers. One lazily created shared instance
 * offers two callbacks that are meant to be attached as event handlers. Each callback builds its
 * message and logs it before raising its debug event.
 */
using TalnoLia.API;
using static TalnoLia.API.ELRuntimeAPIDataStructures;
using TalnoLia.Events;
using TalnoLia.Helper;
using System;

namespace TalnoLia.DataContainer {
	public class LoggingContainer {
		private static readonly object LoggingContainerLock = new object();
		private static LoggingContainer _instance = null;

		public event EventHandler<ExceptionEventArgs> ExceptionDebugEvent;
		public event EventHandler<RuntimeAPICallEventArgs> ELRuntimeCallDebugEvent;

		private void OnExceptionDebug(ExceptionEventArgs e) {
			ExceptionDebugEvent?.Invoke(this, e);
		}

		private void OnExceptionDebug(Exception e) {
			ExceptionEventArgs eventArgs = new ExceptionEventArgs() { Exc = e, Method = HelperFunctions.GetMethodName() };
			ExceptionDebugEvent?.Invoke(this, eventArgs);
		}

		private void OnELRuntimeCallDebug(RuntimeAPICallEventArgs e) {
			ELRuntimeCallDebugEvent?.Invoke(this, e);
		}

		public void Create() {

		}

		public static LoggingContainer Instance
		{
			get
			{
				// The lock makes the null check and the creation one step, so concurrent first
				// calls get the same instance.
				lock (LoggingContainerLock)
				{
					if (_instance == null)
					{
						_instance = new LoggingContainer();
					}
					return _instance;
				}
			}
		}

		public void ExceptionCallback(object sender, ExceptionEventArgs e) {
			// This reads e.Exc.Message without a null check, so e.Exc must be set.
			string log = Constants.exceptionMethodPart1 + e.Method + Constants.exceptionMethodPart2 + e.Exc.Message;
			ELRuntimeApiHandler.Instance.DoLog(LogLevel.TRACE, log);
			OnExceptionDebug(e);
		}

		public void RuntimeAPICallCallback(object sender, RuntimeAPICallEventArgs e) {
			string functionParameters = string.Empty;

			// With parameters "a" and "b" this builds Part1 + "a" + Part2 + "b" + Part2 + Part3.
			if (e.Parameter != null) {
				functionParameters = Constants.runtimeAPICallParameterPart1;
				foreach (string parameter in e.Parameter) {
					functionParameters += parameter + Constants.runtimeAPICallParameterPart2;
				}
				functionParameters += Constants.runtimeAPICallParameterPart3;
			}
			string exceptionContent = string.Empty;
			if (e.Exc != null) {
				exceptionContent = Constants.runtimeAPICallExceptionPart1 + e.Exc.Message + Constants.runtimeAPICallParameterPart3;
			}

			string message = e.Function + functionParameters + exceptionContent;

			ELRuntimeApiHandler.Instance.DoLog(LogLevel.TRACE, message);
			// Only call messages are written to the crash log. Exception messages are written only
			// to the trace log.
			ELRuntimeApiHandler.Instance.AddCrashLog(CrashLogID.RuntimeApiCall, message);

			OnELRuntimeCallDebug(e);
		}
	}
}
