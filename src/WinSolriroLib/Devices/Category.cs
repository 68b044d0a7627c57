using System;

namespace Solriro.Devices
{
	/// <summary>
	/// デバイスのカテゴリ情報を表します。
	/// </summary>
	[Serializable]
	public class Category
	{
		public Category(int id,string name,string description,string imageKey) 
		{
			Id = id;
			Name = name;
			Description = description;
			ImageKey = imageKey;
		}

		/// <summary>
		/// カテゴリIDを取得または設定します
		/// </summary>
		public int Id { get; protected set; }
		/// <summary>
		/// カテゴリ名
		/// </summary>
		public string Name { get; protected set; }
		/// <summary>
		/// カテゴリの説明
		/// </summary>
		public string Description { get; protected set; }
		/// <summary>
		/// カテゴリアイコンイメージのキー
		/// </summary>
		public string ImageKey { get; protected set; }

		public override string ToString()
		{
			// Id is printed as at least two upper-case hex digits; for example, 10 prints as "0A".
			return "ID:"+Id.ToString("X2")+" name:"+Name;
		}
	}
}
