/*
 * Exposes float average and last frame times, plus a circular buffer of frames that each hold four
 * double timings.
 */
namespace SRDebugger.Services
{
	public struct ProfilerFrame
	{
		public double FrameTime;
		public double OtherTime;
		public double RenderTime;
		public double UpdateTime;
	}

	public interface IProfilerService
	{
		float AverageFrameTime { get; }

		float LastFrameTime { get; }

		CircularBuffer<ProfilerFrame> FrameBuffer { get; }
	}
}
