/// <summary>
/// Short global name for Common.Profiler: the same static profiler and sections.
/// </summary>
public class P : Common.Profiler
{
	private P()
	{
	}
}
