// Stand-in for CodeStage Anti-Cheat Toolkit's speed hack detector: it detects nothing.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class SpeedHackDetector
	{
		public static void StartDetection(Action callback) { }
	}
}
