/*
 * Event data carrying one activation volume, set through the constructor.
 */
using System;
using UnityEngine;

public class ActivationVolumeEventArgs : EventArgs
{
	public ActivationVolume ActiveVolume;
	
    public ActivationVolumeEventArgs(ActivationVolume vol)
	{
		this.ActiveVolume = vol;
	}
}
