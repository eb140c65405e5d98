/*
 * Node kinds read and set through IJsonWrapper's GetJsonType and SetJsonType.
 */
namespace WelroRa.URIResource
{
	public enum JsonType
	{
		/// <summary>
		/// 未赋值的节点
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
