namespace WelroRa.URIResource
{
	/// <summary>
	/// Receives the object being filled and the JSON data to map onto it.
	/// </summary>
	public delegate void JsonMapperFunction<T>(T t, JsonData jdv);

	public delegate T ObjectInstanceLoadObject<T>();
	public enum ObjectInstanceMode
	{
		/// <summary>
		/// 非单例模式
		/// </summary>
		instance,
		
		/// <summary>
		/// 单例模式
		/// </summary>
		singleton
	}
}
