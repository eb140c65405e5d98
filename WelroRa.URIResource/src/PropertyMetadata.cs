using System;
using System.Reflection;


namespace WelroRa.URIResource
{
	/// <summary>
	/// Being a struct, each copy of this metadata keeps its own values.
	/// </summary>
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool IsField;
		public Type Type;
	}
}
