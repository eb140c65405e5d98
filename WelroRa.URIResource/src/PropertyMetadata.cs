/*
 * Pairs a reflected member with its type and a field-or-property flag.
 */
using System;
using System.Reflection;


namespace WelroRa.URIResource
{
	/// <summary>
	/// 属性或字段的元数据
	/// </summary>
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool IsField;
		public Type Type;
	}
}
