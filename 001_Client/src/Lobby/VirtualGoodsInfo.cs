/*
 * Stores virtual goods keyed by name and increments Version on every change made through its
 * methods, so holders can spot updates by comparing numbers. Lookups of unknown names return
 * default values rather than throwing.
 */
namespace Client.Lobby
{
	using System;
	using System.Collections.Generic;
	using System.Linq;


	public class VirtualGoodsInfo : IEnumerable<KeyValuePair<string, VirtualGoodInfo>>
	{
		private Dictionary<string, VirtualGoodInfo> vGoods = new Dictionary<string, VirtualGoodInfo>();

		public int Version { get; set; }

		public int Count
		{
			get { return this.vGoods == null ? 0: this.vGoods.Count; }
		}

		public void SetVGood(VirtualGoodInfo info)
		{
			this.vGoods[info.name] = info;
			++this.Version;
		}

		public void AddVGood(VirtualGoodInfo info)
		{
			// Unlike SetVGood, which overwrites, a duplicate name is an error here.
			if(this.vGoods.ContainsKey(info.name))
				throw new ArgumentException("Virtual goods list contains virtual good with name '"+info.name+"' already!");
			this.vGoods[info.name] = info;
			++this.Version;
		}

		public VirtualGoodInfo GetVirtualGoodInfo(string name)
		{
			if(name == null)
				return new VirtualGoodInfo();
			VirtualGoodInfo vGood;
			this.vGoods.TryGetValue(name, out vGood);
			return vGood;
		}
        
		public IEnumerable<VirtualGoodInfo> GetVirtualGoods(params string[] tags)
		{
			if(tags == null)
				return this.vGoods.Values;

			// An item must carry every non-empty tag given; empty tag strings are ignored, and
			// items with no tag list never match. The query is lazy, so it sees later changes to
			// the dictionary.
			return this.vGoods.Values == null ? new VirtualGoodInfo[0] : this.vGoods.Values.Where(item => 
			{
				if(item.tags == null)
					return false;

				for(int i = 0; i < tags.Length; ++i)
				{
					if(!string.IsNullOrEmpty(tags[i]) && !item.tags.Contains(tags[i]))
						return false;
				}

				return true;
			});
		}

		public void Clear()
		{
			this.vGoods.Clear();
			++this.Version;
		}

		#region Implementation of IEnumerable

		public IEnumerator<KeyValuePair<string, VirtualGoodInfo>> GetEnumerator()
		{
			return this.vGoods.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.vGoods.GetEnumerator();
		}

		#endregion
	}
}
