/*
 * Maps names to URL strings, filled from a JSON array of objects with "name" and "url" or by Add,
 * and shared through a lazily created static instance. Keys are lower-cased on every insert and
 * lookup, so matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
namespace WelroRa.URIResource
{
	public class URIMap
	{
		public Dictionary<string, string> _maps;
		public URIMap()
		{
			_maps = new Dictionary<string, string>();
		}
		public  bool Contains(string key)
		{
			return _maps.ContainsKey(key.ToLower());
		}
		public  string this[string key]
		{
			get { 
				// Throws KeyNotFoundException for an unknown name, so check with Contains first.
				return _maps[key.ToLower()]; 
			}
		}
		public  void Config(string urimapFileName)
		{
			JsonData mapdata = JsonMapper.ToObject(File.ReadAllText(urimapFileName,System.Text.Encoding.UTF8));
			for(int i=0;i<mapdata.Count;i++){
				// A name already present is skipped, so the first entry for a name, from Add or an
				// earlier file, is kept.
				if(_maps.ContainsKey(mapdata[i]["name"].ToString().ToLower())){

				}else
					_maps.Add(mapdata[i]["name"].ToString().ToLower(),mapdata[i]["url"].ToString());
			}
		}
		public  void Add(string name,string url){
			if (_maps.ContainsKey(name.ToLower()))
				return;
			_maps.Add(name.ToLower(),url);
		}
		public static URIMap Instance{
			get{ 
				if(_instance==null )
					_instance=new URIMap();
				return _instance;
			}
		}
		static URIMap _instance= null;
		
	}
}
