/*
 * Declares an event that carries an instance id passed to OnInstanceTypeChanged.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    public interface IInstanceTypeChangedService
	{
		event EventHandler<InstanceTypeChangedArgs> InstanceTypeChanged;
		void OnInstanceTypeChanged(string instanceId);
	}
}
