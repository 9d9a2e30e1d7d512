/*
 * Flag set of water modes; Simple is zero, meaning no flags.
 */
using LPWAsset;
using UnityEngine;

namespace LPWAsset
{
	[System.Flags]
	public enum WaterMode
	{
		Simple = 0,
		Reflective = 1,
		Refractive = 2,
	}
}
