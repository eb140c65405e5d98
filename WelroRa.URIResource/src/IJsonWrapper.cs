/*
 * Declares the contract for a JSON node that can act as a list, as an ordered dictionary or as one
 * typed value. The Is* flags and GetJsonType report the node's kind, and each Get* and Set* pair
 * reads or assigns one value type. ToJson either returns text or writes into a JsonWriter.
 */
using System.Collections;
using System.Collections.Specialized;
using System;


namespace WelroRa.URIResource
{
	public interface IJsonWrapper : IList, IOrderedDictionary, IDictionary, ICollection, IEnumerable
	{
		bool IsArray { get; }
		bool IsObject { get; }

		bool IsInt { get; }
		bool IsLong { get; }
		bool IsDouble { get; }
		bool IsFloat { get; }
		bool IsBoolean { get; }
		bool IsString { get; }
		bool IsGuid { get; }
		bool IsDateTime { get; }
		bool IsBytes { get; }

		JsonType GetJsonType ();
		long GetLong ();
		int GetInt ();
	   
		double GetDouble ();
		float GetFloat ();
		bool GetBoolean ();
		string GetString ();
		Guid GetGuid ();
		DateTime GetDateTime ();
		Byte[] GetBytes ();

		/// <summary>
		/// 设置节点类型
		/// </summary>
		void SetJsonType (JsonType type);
		void SetLong (Int64 val);
		void SetInt (int val);
		void SetDouble (double val);
		void SetFloat (float val);
		void SetBoolean (bool val);
		void SetString (string val);
		void SetGuid (Guid val);
		void SetDateTime(DateTime val);
		void SetBytes (Byte[] val);
		void ToJson (JsonWriter writer);
		string ToJson ();
	}
}
