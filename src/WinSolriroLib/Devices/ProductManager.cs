/*
 * Loads a product catalogue from an embedded XML resource once, on first use, and answers lookups
 * by hexadecimal product ID. The private constructor parses the Top/Products elements into Product
 * objects keyed by ProductId. Each static method first creates the single instance if it is still
 * null, then reads the dictionary. If the resource stream is null, the dictionary stays empty and
 * every lookup misses. Product is a record whose values are all fixed by its constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Solriro.Devices
{
    /// <summary>
    /// 製品の概要
    /// </summary>
    public class ProductManager
    {
        static private ProductManager instance = null;

        /// <summary>
        /// Keyed by the ProductId attribute parsed as hex; the same key set answers GetProductFrom,
        /// ContainsUid and ContainsWdCode.
        /// </summary>
        Dictionary<int, Product> products;

        private ProductManager()
        {
            this.products = new Dictionary<int, Product>();

            Stream stream = SolriroResource.GetUnitsXmlStream();
            if (stream == null)
            {
                // With no resource the catalogue stays empty, and GetProductFrom then returns null
                // for any ID.
                return;
            }

            XmlDocument doc = new XmlDocument();
            // The stream is disposed as soon as the document has loaded.
            using (stream)
            {
                doc.Load(stream);
            }

            XmlNode categoriesNode = doc["Top"]["Categories"];
            foreach (XmlNode node in categoriesNode.ChildNodes)
            {
                int categoryId = int.Parse(node.Attributes["Id"].InnerText, System.Globalization.NumberStyles.HexNumber);
                string name = node["Name"].InnerText;
                string description = node["Description"].InnerText;
                string imageKey = node["ImageKey"].InnerText;
            }

            XmlNode seriesNode = doc["Top"]["Series"];
            foreach (XmlNode node in seriesNode.ChildNodes)
            {
                int seriesId = int.Parse(node.Attributes["Id"].InnerText, System.Globalization.NumberStyles.HexNumber);
                string name = node["Name"].InnerText;
                string description = node["Description"].InnerText;
                string imageKey = node["ImageKey"].InnerText;
            }

            XmlNode productsNode = doc["Top"]["Products"];
            foreach (XmlNode node in productsNode.ChildNodes)
            {
                // IDs are hex strings without a prefix, so "1A" parses to 26. A missing element or
                // attribute makes the indexer return null, the InnerText read that follows throws,
                // and construction fails.
                int productId = int.Parse(node.Attributes["ProductId"].InnerText, System.Globalization.NumberStyles.HexNumber);
                int categoryId = int.Parse(node["CategoryId"].InnerText, System.Globalization.NumberStyles.HexNumber);
                int seriesId = int.Parse(node["SeriesId"].InnerText, System.Globalization.NumberStyles.HexNumber);

                // Text elements are taken as they are; an empty element gives an empty string, not
                // null.
                string name = node["Name"].InnerText;
                string description = node["Description"].InnerText;
                string imgName = node["Image"].InnerText;
                string url = node["Url"].InnerText;
                string toolDatabase = node["Tools"].InnerText;
                string firmwareDatabase = node["Firmwares"].InnerText;
                string pinDatabase = node["Pins"].InnerText;
                string manualDatabase = node["Manuals"].InnerText;
                string gadgetDatabase = node["Gadgets"].InnerText;

                Product p = new Product(
                    productId,
                    categoryId,
                    seriesId,
                    name,
                    description,
                    imgName,
                    url,
                    toolDatabase,
                    firmwareDatabase,
                    pinDatabase,
                    manualDatabase,
                    gadgetDatabase
                );

                // Dictionary.Add throws on a repeated ProductId, so product IDs in the XML must be
                // unique.
                this.products.Add(productId, p);
            }
        }


        /// <summary>
        /// ProductIdから、Productを作成する
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static Product GetProductFrom(int productId)
        {
            // Lazy creation: the first call of any static method pays for loading and parsing the
            // XML.
            if (ProductManager.instance == null)
            {
                // ユニット情報をreadする
                ProductManager.instance = new ProductManager();
            }

            Product product = null;
            // An empty catalogue skips the lookup; otherwise an absent ID only writes a debug
            // line.
            if (ProductManager.instance.products.Count > 0)
            {
                // StringIdから、UnitInfoを作成する；
                if (!ProductManager.instance.products.TryGetValue(productId, out product))
                {
                    System.Diagnostics.Debug.WriteLine("対応していないディバイス");
                }
            }
            // Null in both of those cases, so callers must check before use.
            return product;
        }

        static public bool ContainsWdCode(int wdCode)
        {
            if (ProductManager.instance == null)
            {
                // ユニット情報をreadする
                ProductManager.instance = new ProductManager();
            }
            // WD codes share the product-ID key space, so this is the same lookup as ContainsUid.
            return ContainsUid(wdCode);
        }

        static public bool ContainsUid(int uid)
        {
            if (ProductManager.instance == null)
            {
                // ユニット情報をreadする
                ProductManager.instance = new ProductManager();
            }
            return instance.products.ContainsKey(uid);
        }
    }

    /// <summary>
    /// 個々の製品
    /// </summary>
    [Serializable]
    public class Product
    {

        /// <summary>
        /// Values go into readonly fields with no setters, so a Product cannot change after
        /// construction.
        /// </summary>
        public Product(
            int productId,
            int categoryId,
            int seriesId,
            string name,
            string description,
            string imageKey,
            string url,
            string tools,
            string firmwares,
            string pins, 
            string manuals,
            string gadgets
         )
        {
            this.productId = productId;
            this.categoryId = categoryId;
            this.seriesId = seriesId;
            this.name = name;

            this.description = description;
            this.imageKey = imageKey;
            this.url = url;
            this.tools = tools;
            this.firmwares = firmwares;
            this.pins = pins;
            this.manuals = manuals;
            this.gadgets = gadgets;
        }

        private Product() { }

        private readonly int productId;
        public int ProductId
        {
            get { return productId; }
        }

        private readonly int categoryId;
        public int CategoryId
        {
            get
            {
                return categoryId;
            }
        }

        private readonly int seriesId;
        public int SeriesId
        {
            get { return seriesId; }
        }

        private readonly string name;
        public string Name
        {
            get
            {
                return name;
            }
        }

        private readonly string description;
        public string Description
        {
            get
            {
                return description;
            }
        }

        private readonly string imageKey;
        public string ImageKey
        {
            get
            {
                return imageKey;
            }
        }

        private readonly string url;

        readonly string tools;
        public string ToolDatabase
        {
            get
            {
                return tools;
            }
        }
        /// <summary>
        /// Returns true for every product; the tools string is not consulted.
        /// </summary>
        public bool ToolEnabled
        {
            get
            {
                return true;
            }
        }

        readonly string firmwares;
        public string FirmwareDatabase
        {
            get
            {
                return firmwares;
            }
        }

        private readonly string pins;
        public string PinDatabase
        {
            get
            {
                return pins;
            }
        }

        private readonly string manuals;
        public string ManualDatabase
        {
            get
            {
                return manuals;
            }
        }

        private readonly string gadgets;
        public string GadgetDatabase
        {
            get
            {
                return gadgets;
            }
        }

        public override string ToString()
        {
            // Category and series are shown in hex, right-aligned in two and four columns:
            // category 4, series 0x102 and name N give " 4( 102): N".
            return string.Format("{0,2:X}({1,4:X}): {2}", categoryId, seriesId, this.Name);
        }
    }
}
