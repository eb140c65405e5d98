namespace WelroRa.URIResource
{
	public enum JsonType
	{
		/// <summary>
		/// As the first member, None is the default value of a JsonType field.
		/// </summary>
		None,
		Object,
		Array,
		String,
		Int,
		Long,
		Float,
		Double,
		Boolean,
		Bytes,
		Datetime,
		Guid
	}
}
