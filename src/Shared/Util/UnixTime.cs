public static class UnixTime
{
	private static readonly DateTimeOffset Epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

	public static DateTimeOffset ToDateTimeOffset(long seconds)
	{
		return Epoch.AddSeconds(seconds);
	}

	public static long FromDateTimeOffset(DateTimeOffset time)
	{
		return (long)(time - Epoch).TotalSeconds;
	}
}
