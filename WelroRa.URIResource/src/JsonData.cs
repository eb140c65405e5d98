/*
 * Tree node for a JSON document, where the type field decides which storage is live: value for
 * scalars, list for arrays, and an insertion-ordered dictionary for objects. A None node becomes
 * an array or an object on its first collection use, and any other mismatch throws
 * InvalidOperationException. Every setter that stores a child passes it through Wrap, which turns
 * CLR primitives into nodes. ToJson walks the tree depth first into a JsonWriter, and the explicit
 * interface members forward to the same list or dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON 文档节点: 对象, 数组或一个值
    /// </summary>
    public class JsonData : IJsonWrapper
    {
        /// <summary>
        /// At most one storage is non-null at a time: SetJsonType creates list only for Array and
        /// dict only for Object, and it clears value.
        /// </summary>
        JsonType type;
        /// <summary>
        /// Holds the boxed scalar for Int, Long, Double, Float, Boolean, String, Guid, Datetime or
        /// Bytes nodes.
        /// </summary>
        object value;
        List<JsonData> list;
        OrderedDictionary dict;

        /// <summary>
        /// 构造未赋值的节点
        /// </summary>
        public JsonData()
        {
            // A None node is written as JSON null, and it becomes an array or an object the first
            // time it is indexed or added to.
            this.type = JsonType.None;
        }

        /// <summary>
        /// 构造指定类型的节点
        /// </summary>
        public JsonData(JsonType type)
        {
            SetJsonType(type);
        }

        /// <summary>
        /// 新的空对象节点
        /// </summary>
        public static JsonData Empty
        {
            get {
                // Returns a new node on each read, so callers never share one empty object.
                return new JsonData(JsonType.Object);
            }
        }

        /// <summary>
        /// int 转换为节点
        /// </summary>
        public static implicit operator JsonData(int data)
        {
            JsonData node = new JsonData();
            node.SetInt(data);
            return node;
        }

        /// <summary>
        /// string 转换为节点
        /// </summary>
        public static implicit operator JsonData(string data)
        {
            JsonData node = new JsonData();
            node.SetString(data);
            return node;
        }

        /// <summary>
        /// 对象节点的属性
        /// </summary>
        public JsonData this[string prop]
        {
            get {
                // A missing property yields null instead of throwing. Reading from a None node
                // first turns it into an empty object.
                return (JsonData)EnsureObject()[prop];
            }

            set {
                // A new name is appended. Assigning to an existing name replaces its value but
                // keeps its original position.
                EnsureObject()[prop] = Wrap(value);
            }
        }

        /// <summary>
        /// 数组节点的元素, 或对象节点的第 index 个属性
        /// </summary>
        public JsonData this[int index]
        {
            get {
                // On an object, the index picks properties by insertion order, so 0 is the first
                // name added. On a None node the get converts it to an empty array, so any index
                // then throws ArgumentOutOfRangeException.
                if (this.type == JsonType.Object) return (JsonData)this.dict[index];
                return EnsureList()[index];
            }

            set {
                if (this.type == JsonType.Object) this.dict[index] = Wrap(value);
                else EnsureList()[index] = Wrap(value);
            }
        }

        /// <summary>
        /// 数组元素或对象属性的个数
        /// </summary>
        public int Count
        {
            get {
                // Scalar and None nodes count as 0 and are not converted.
                if (this.type == JsonType.Object) return this.dict.Count;
                if (this.type == JsonType.Array) return this.list.Count;
                return 0;
            }
        }

        #region 值与类型

        public bool IsArray { get { return this.type == JsonType.Array; } }
        public bool IsObject { get { return this.type == JsonType.Object; } }
        public bool IsInt { get { return this.type == JsonType.Int; } }
        public bool IsLong { get { return this.type == JsonType.Long; } }
        public bool IsDouble { get { return this.type == JsonType.Double; } }
        public bool IsFloat { get { return this.type == JsonType.Float; } }
        public bool IsBoolean { get { return this.type == JsonType.Boolean; } }
        public bool IsString { get { return this.type == JsonType.String; } }
        public bool IsGuid { get { return this.type == JsonType.Guid; } }
        public bool IsDateTime { get { return this.type == JsonType.Datetime; } }
        public bool IsBytes { get { return this.type == JsonType.Bytes; } }

        public JsonType GetJsonType() { return this.type; }
        /// <summary>
        /// The getters unbox without conversion, so the type must match exactly: GetLong on an Int
        /// node throws InvalidCastException, and GetInt on a None node throws because value is
        /// null.
        /// </summary>
        public long GetLong() { return (long)this.value; }
        public int GetInt() { return (int)this.value; }
        public double GetDouble() { return (double)this.value; }
        public float GetFloat() { return (float)this.value; }
        public bool GetBoolean() { return (bool)this.value; }
        public string GetString() { return (string)this.value; }
        public Guid GetGuid() { return (Guid)this.value; }
        public DateTime GetDateTime() { return (DateTime)this.value; }
        public byte[] GetBytes() { return (byte[])this.value; }

        /// <summary>
        /// 设置节点类型, 清除原有的值
        /// </summary>
        public void SetJsonType(JsonType type)
        {
            // Any old value or children are dropped, and setting Array or Object again gives a
            // fresh empty collection.
            this.type = type;
            this.value = null;
            this.list = type == JsonType.Array ? new List<JsonData>() : null;
            this.dict = type == JsonType.Object ? new OrderedDictionary() : null;
        }

        public void SetLong(long val) { Set(JsonType.Long, val); }
        public void SetInt(int val) { Set(JsonType.Int, val); }
        public void SetDouble(double val) { Set(JsonType.Double, val); }
        public void SetFloat(float val) { Set(JsonType.Float, val); }
        public void SetBoolean(bool val) { Set(JsonType.Boolean, val); }
        public void SetString(string val) { Set(JsonType.String, val); }
        public void SetGuid(Guid val) { Set(JsonType.Guid, val); }
        public void SetDateTime(DateTime val) { Set(JsonType.Datetime, val); }
        public void SetBytes(byte[] val) { Set(JsonType.Bytes, val); }

        void Set(JsonType type, object val)
        {
            // SetJsonType must run first, because it resets value to null.
            SetJsonType(type);
            this.value = val;
        }

        #endregion

        #region JSON 文本

        /// <summary>
        /// 写入 JSON 文本
        /// </summary>
        public void ToJson(JsonWriter writer)
        {
            switch (this.type)
            {
                case JsonType.Object:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in this.dict)
                    {
                        // Object keys must be strings here; a key of another type added through
                        // IDictionary makes this cast throw InvalidCastException.
                        writer.WritePropertyName((string)entry.Key);
                        ((JsonData)entry.Value).ToJson(writer);
                    }
                    writer.WriteEndObject();
                    break;

                case JsonType.Array:
                    writer.WriteStartArray();
                    foreach (JsonData item in this.list) item.ToJson(writer);
                    writer.WriteEndArray();
                    break;

                case JsonType.None:
                    // None nodes, including JSON nulls read by JsonMapper, are written back as
                    // null.
                    writer.WriteNull();
                    break;

                default:
                    // Scalars are handed to the writer as objects, and the writer picks the JSON
                    // form from the runtime type.
                    writer.WriteValue(this.value);
                    break;
            }
        }

        /// <summary>
        /// JSON 文本
        /// </summary>
        public string ToJson()
        {
            using (StringWriter text = new StringWriter())
            {
                // The writer is disposed before the text is read, so its output is complete.
                // Disposing it also closes the StringWriter, whose ToString still returns the
                // buffered text.
                using (JsonWriter writer = new JsonWriter(text))
                {
                    ToJson(writer);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// 字符串节点为其文本, 其它节点为 JSON 文本
        /// </summary>
        public override string ToString()
        {
            // A string node gives its raw text, so a node holding abc prints abc here, while
            // ToJson prints it in quotes.
            if (this.type == JsonType.String) return (string)this.value;
            return ToJson();
        }

        #endregion

        #region 集合

        List<JsonData> EnsureList()
        {
            // Only an unassigned node may turn into an array; scalar and object nodes throw.
            if (this.type == JsonType.None) SetJsonType(JsonType.Array);
            if (this.type != JsonType.Array) throw new InvalidOperationException("JsonData is not an array");
            return this.list;
        }

        OrderedDictionary EnsureObject()
        {
            if (this.type == JsonType.None) SetJsonType(JsonType.Object);
            if (this.type != JsonType.Object) throw new InvalidOperationException("JsonData is not an object");
            return this.dict;
        }

        /// <summary>
        /// Source for enumeration and CopyTo: object nodes yield DictionaryEntry items, array nodes
        /// yield JsonData, and a scalar node throws.
        /// </summary>
        ICollection Collection
        {
            get {
                if (this.type == JsonType.Object) return this.dict;
                return EnsureList();
            }
        }

        /// <summary>
        /// An existing node passes through as the same reference, not a copy, and null becomes a
        /// None node. An int stays Int and a long stays Long, while any type not listed, such as
        /// decimal, throws ArgumentException.
        /// </summary>
        static JsonData Wrap(object value)
        {
            JsonData node = value as JsonData;
            if (node != null) return node;
            node = new JsonData();
            if (value is int) node.SetInt((int)value);
            else if (value is long) node.SetLong((long)value);
            else if (value is double) node.SetDouble((double)value);
            else if (value is float) node.SetFloat((float)value);
            else if (value is bool) node.SetBoolean((bool)value);
            else if (value is string) node.SetString((string)value);
            else if (value is Guid) node.SetGuid((Guid)value);
            else if (value is DateTime) node.SetDateTime((DateTime)value);
            else if (value is byte[]) node.SetBytes((byte[])value);
            else if (value != null) throw new ArgumentException(string.Format("{0} is not a JSON value", value.GetType()));
            return node;
        }

        int ICollection.Count { get { return Count; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        void ICollection.CopyTo(Array array, int index) { Collection.CopyTo(array, index); }
        IEnumerator IEnumerable.GetEnumerator() { return Collection.GetEnumerator(); }

        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        /// <summary>
        /// this[index] already wraps, so here the second Wrap only passes the node through.
        /// </summary>
        object IList.this[int index] { get { return this[index]; } set { this[index] = Wrap(value); } }
        /// <summary>
        /// Returns the new element's index, for example 0 after adding to an empty array.
        /// </summary>
        int IList.Add(object value) { EnsureList().Add(Wrap(value)); return this.list.Count - 1; }
        /// <summary>
        /// Lookup uses the list's default equality on JsonData, and a value that is not a JsonData
        /// gives -1.
        /// </summary>
        int IList.IndexOf(object value) { return EnsureList().IndexOf(value as JsonData); }
        void IList.Insert(int index, object value) { EnsureList().Insert(index, Wrap(value)); }

        /// <summary>
        /// On a None node this creates an empty array; on a scalar it throws.
        /// </summary>
        public void Clear()
        {
            if (this.type == JsonType.Object) this.dict.Clear();
            else EnsureList().Clear();
        }

        /// <summary>
        /// For objects this tests property names, not values.
        /// </summary>
        public bool Contains(object value)
        {
            if (this.type == JsonType.Object) return this.dict.Contains(value);
            return EnsureList().Contains(value as JsonData);
        }

        /// <summary>
        /// For objects the argument is a property name; for arrays it is the element node to
        /// remove.
        /// </summary>
        public void Remove(object value)
        {
            if (this.type == JsonType.Object) this.dict.Remove(value);
            else EnsureList().Remove(value as JsonData);
        }

        /// <summary>
        /// On an object this removes the property at that insertion position.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (this.type == JsonType.Object) this.dict.RemoveAt(index);
            else EnsureList().RemoveAt(index);
        }

        bool IDictionary.IsFixedSize { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }
        /// <summary>
        /// Keys and Values come from the dictionary itself, and reading them turns a None node into
        /// an object.
        /// </summary>
        ICollection IDictionary.Keys { get { return EnsureObject().Keys; } }
        ICollection IDictionary.Values { get { return EnsureObject().Values; } }
        object IDictionary.this[object key] { get { return EnsureObject()[key]; } set { EnsureObject()[key] = Wrap(value); } }
        /// <summary>
        /// Adding a name that already exists throws ArgumentException, unlike the string indexer,
        /// which replaces the value.
        /// </summary>
        void IDictionary.Add(object key, object value) { EnsureObject().Add(key, Wrap(value)); }
        IDictionaryEnumerator IDictionary.GetEnumerator() { return EnsureObject().GetEnumerator(); }

        /// <summary>
        /// Reads and writes properties by insertion position.
        /// </summary>
        object IOrderedDictionary.this[int index] { get { return EnsureObject()[index]; } set { EnsureObject()[index] = Wrap(value); } }
        void IOrderedDictionary.Insert(int index, object key, object value) { EnsureObject().Insert(index, key, Wrap(value)); }
        IDictionaryEnumerator IOrderedDictionary.GetEnumerator() { return EnsureObject().GetEnumerator(); }

        #endregion
    }
}
