/*
 * Immutable event data for cyclic request changes: the target and id that identify the cycle, and
 * the event type (Read after a completed request, Action after AccessCache).
 */
using System;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
	public class CyclingRequestChangeEventArgs : EventArgs
	{
		public string Id { get; private set; }

		public CyclicRequestEventType Type { get; private set; }

		public object Target { get; private set; }

		public CyclingRequestChangeEventArgs(object target, string id, CyclicRequestEventType type)
		{
			Target = target;
			Id = id;
			Type = type;
		}
	}
}
