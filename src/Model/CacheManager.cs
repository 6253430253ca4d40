/*
 * Keeps per-type, per-name lists of remembered text values in an XML file that is loaded once at
 * construction and held in memory, where only Save writes it back, directly or through the Clear
 * methods. Values sit under the first Caches element, as Cache elements keyed by Type, then
 * CacheEntry elements keyed by Name, then CacheEntryValue elements. Ordinary values are stored
 * once and count their uses in a UsedCount attribute, while history values are appended on every
 * call and carry no count. Reads sort by use count, by text or by recency depending on the entry
 * kind, and each XPath literal is built through ToXPathLiteral.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace PSADTPackageWizard.Model
{
    public class CacheManager
    {
        private FileInfo _cacheFile;
        private XmlDocument _xmlDocument;

        public CacheManager(string cacheFilePath)
        {
            // The path is kept so Save writes back to the same file, and Load throws if the file
            // is missing or is not well-formed XML.
            this._cacheFile = new FileInfo(cacheFilePath);
            this._xmlDocument = new XmlDocument();
            this._xmlDocument.Load(cacheFilePath);
        }

        public List<string> this[string type, string name, bool isHistoryEntry]
        {
            get
            {
                return GetCacheEntryValues(type, name, isHistoryEntry);
            }

        }

        public List<string> GetCacheEntryValues(string type, string name, bool isHistoryEntry = false)
        {
            // The trailing double slash collects CacheEntryValue elements at any depth below the
            // entry, in document order.
            string xpath = string.Format("//Caches[1]/Cache[@Type={0}]/CacheEntry[@Name={1}]//CacheEntryValue", ToXPathLiteral(type), ToXPathLiteral(name));
            string xpathUsedItems = string.Format("//Caches[1]/Cache[@Type={0}]/CacheEntry[@Name={1}]//CacheEntryValue[@UsedCount>=1]", ToXPathLiteral(type), ToXPathLiteral(name));

            XmlNodeList nodes = this._xmlDocument.SelectNodes(xpath);
            XmlNodeList usedNodes = this._xmlDocument.SelectNodes(xpathUsedItems);

            IEnumerable<XmlElement> collection = nodes.Cast<XmlElement>();
            if (!isHistoryEntry)
            {              
                // When every value has a UsedCount of at least 1, values are sorted most-used
                // first, and so is an empty entry, where both counts are 0. If any value lacks the
                // count, the list falls back to alphabetical order by text, so the parse only runs
                // when every element carries the attribute.
                if (nodes.Count == usedNodes.Count)
                {
                    collection = collection.OrderByDescending(xmlElement => int.Parse(xmlElement.Attributes["UsedCount"].Value));
                }
                else
                {
                    collection = collection.OrderBy(xmlElement => xmlElement.InnerText);
                }
            }
            else
            {
                // History values are appended in call order, so reversing document order puts the
                // most recently added value first.
                collection = collection.Reverse();
            }

            List<string> cachedValues = new List<string>();
            foreach (XmlElement xmlElement in collection)
            {
                cachedValues.Add(xmlElement.InnerText);
            }           

            return cachedValues;
        }

        public void AddCacheEntryValue(string type, string name, string value, bool isHistoryEntry = false)
        {
            // Blank or whitespace-only values are ignored and leave the document unchanged.
            if (value.Trim() == "") return;

            // Create Cache(<Type>) node if it does not exist
            string cacheXpath = string.Format("//Caches[1]/Cache[@Type={0}]", ToXPathLiteral(type));
            // Searched among the children of the cache node and of its entry.
            string cacheEntryXpath = string.Format("CacheEntry[@Name={0}]", ToXPathLiteral(name));
            // The text() test matches only a value element whose text equals the value exactly, so
            // values that differ by case or whitespace get separate elements.
            string cachedValueXpath = string.Format("CacheEntryValue[text()={0}]", ToXPathLiteral(value));

            XmlElement cache = this._xmlDocument.SelectSingleNode(cacheXpath) as XmlElement;
            if (cache == null)
            {
                // New caches go under the first Caches element, which the loaded file must already
                // contain.
                XmlElement caches = this._xmlDocument.SelectSingleNode("//Caches[1]") as XmlElement;
                XmlElement newCache = _xmlDocument.CreateElement("Cache");
                newCache.SetAttribute("Type", type);
                caches.AppendChild(newCache);
                cache = newCache;
            }

            // Create CacheEntry(<Name>) if it does not exist
            XmlElement cacheEntry = cache.SelectSingleNode(cacheEntryXpath) as XmlElement;
            if (cacheEntry == null)
            {
                XmlElement newCacheEntry = _xmlDocument.CreateElement("CacheEntry");
                newCacheEntry.SetAttribute("Name", name);
                cache.AppendChild(newCacheEntry);
                cacheEntry = newCacheEntry;
            }

            XmlElement cachedValue = cacheEntry.SelectSingleNode(cachedValueXpath) as XmlElement;
            // History values always get a new element, even when the same text already exists, so
            // repeats stay as separate history items.
            if (cachedValue == null || isHistoryEntry)
            {
                XmlElement newCachedValue = _xmlDocument.CreateElement("CacheEntryValue");
                newCachedValue.InnerText = value;
                cacheEntry.AppendChild(newCachedValue);
                cachedValue = newCachedValue;
            }

            if (!isHistoryEntry)
            {
                // Example: an existing value with UsedCount "2" becomes "3", and a newly created
                // one starts at "1". The change stays in memory until Save.
                if (cachedValue.HasAttribute("UsedCount"))
                {
                    int usageCount = int.Parse(cachedValue.Attributes["UsedCount"].Value);
                    usageCount = usageCount + 1;
                    cachedValue.SetAttribute("UsedCount", "" + usageCount);
                }
                else
                {
                    cachedValue.SetAttribute("UsedCount", "1");
                }
            }
        }

        public void Save()
        {
            this._xmlDocument.Save(this._cacheFile.FullName);
        }

        public void ClearAll()
        {
            XmlElement caches = this._xmlDocument.SelectSingleNode("//Caches[1]") as XmlElement;
            // RemoveAll drops every child and attribute of Caches but keeps the element itself, so
            // later adds can still find it. The cleared document is written at once.
            caches.RemoveAll();
            Save();
        }

        public void ClearByType(string type)
        {
            string cacheXpath = string.Format("//Caches[1]/Cache[@Type={0}]", ToXPathLiteral(type));
            XmlElement cache = this._xmlDocument.SelectSingleNode(cacheXpath) as XmlElement;
            // Setting InnerText to empty removes every entry of that type but keeps the Cache
            // element and its Type attribute.
            if (cache != null) cache.InnerText = "";
            Save();
        }

        public void ClearByName(string name)
        {                   
            // This matches the first entry with that name under any type. RemoveAll also strips
            // the Name attribute, which leaves an empty CacheEntry with no name.
            string cacheEntryXpath = string.Format("//CacheEntry[@Name={0}]", ToXPathLiteral(name));
            XmlElement cacheEntry = this._xmlDocument.SelectSingleNode(cacheEntryXpath) as XmlElement;
            if (cacheEntry != null) cacheEntry.RemoveAll();
            Save();
        }

        private static string ToXPathLiteral(string value)
        {
            if (value == null) value = "";
            // A quote style the value does not contain is chosen, so it's becomes "it's". When
            // both kinds of quote appear, the value is split at its single quotes and rejoined
            // with concat, so a'b"c becomes concat('a', "'", 'b"c'). Null is treated as empty.
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
