/*
 * Pairs a job's metadata with its data stream; the constructor sets both once.
 */
namespace Spooler.Domain;

using System.IO;

public class Job
{
	public readonly Stream Data;
	public readonly JobInfo Info;

	public Job(JobInfo info, Stream data)
	{
		Data = data;
		Info = info;
	}
}
