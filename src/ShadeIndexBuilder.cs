/*
 * Numbers shades by grouping their 2D positions into rows and counting left to right, starting
 * from the row with the highest line number. AddShade records each shade along with its insertion
 * order. Build sorts the shades by y, starts a new row at each large gap, reorders the list and
 * assigns the numbers. ForEachShade and ExportToJSONString read those numbers, so Build must run
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class ShadeIndexBuilder
{
    private List<ShadeInfo> m_shadeInfoList = new List<ShadeInfo>();

	public void AddShade(string shadeName, string productName, string externalId, Vector2 position)
    {
        ShadeInfo shadeInfo = new ShadeInfo();
        shadeInfo.shadeName = shadeName;
        shadeInfo.position = position;
        shadeInfo.productName = productName;
        shadeInfo.externalId = externalId;
        // ForEachShade reports results with this index, so callers can match them to their own
        // order after Build reorders the list.
        shadeInfo.originIndex = m_shadeInfoList.Count;
        m_shadeInfoList.Add(shadeInfo);
    }

    public void Build(float distance)
    {
        if (m_shadeInfoList.Count == 0)
        {
            Debug.Log("No shade to process");
            return;
        }

        List<ShadeInfo> shadeInfoSorted = new List<ShadeInfo>(m_shadeInfoList);
        shadeInfoSorted.Sort(delegate (ShadeInfo a, ShadeInfo b) { return a.position.y.CompareTo(b.position.y); });

        float totalLength = shadeInfoSorted[shadeInfoSorted.Count - 1].position.y - shadeInfoSorted[0].position.y;

        for (int i = 1; i < shadeInfoSorted.Count; ++i)
        {
            if ((shadeInfoSorted[i].position.y - shadeInfoSorted[i - 1].position.y) / totalLength > distance)
            {
                shadeInfoSorted[i].line = shadeInfoSorted[i - 1].line + 1;
            }
            else
            {
                shadeInfoSorted[i].line = shadeInfoSorted[i - 1].line;
            }
        }

        // Both lists hold the same ShadeInfo objects, so the lines set above apply here. The order
        // is by descending line, then by ascending x.
        m_shadeInfoList.Sort(delegate (ShadeInfo a, ShadeInfo b)
        {
            return a.line == b.line ? a.position.x.CompareTo(b.position.x) : b.line - a.line;
        });

        Dictionary<string, int> shadeIndexDictionnary = new Dictionary<string, int>();
        // Numbers start at 1. Shades with the same non-null externalId share the number of the
        // first one in order, and a shade with a null externalId always gets a new number.
        int lastShadeIndex = 1;

        for (int i = 0; i < m_shadeInfoList.Count; ++i)
        {
            int shadeIndex = 0;
            if (m_shadeInfoList[i].externalId != null &&
                shadeIndexDictionnary.TryGetValue(m_shadeInfoList[i].externalId, out shadeIndex))
            {
                m_shadeInfoList[i].shadeIndex = shadeIndex;
            }
            else
            {
                m_shadeInfoList[i].shadeIndex = lastShadeIndex;
                if (m_shadeInfoList[i].externalId != null)
                {
                    shadeIndexDictionnary.Add(m_shadeInfoList[i].externalId, lastShadeIndex);
                }
                ++lastShadeIndex;
            }
        }
    }

    public void ForEachShade(Action<int, string> func)
    {
        for (int i = 0; i < m_shadeInfoList.Count; ++i)
        {
            func(m_shadeInfoList[i].originIndex, m_shadeInfoList[i].shadeIndex.ToString());
        }
    }

    public string ExportToJSONString()
    {
        // Returns null when there are no shades. Otherwise it emits one entry per distinct number,
        // in numbering order, taking the product and shade names from the first shade with that
        // number.
        if (m_shadeInfoList.Count == 0) return null;

        JArray jsonShadeArray = new JArray();
        List<int> indexList = new List<int>();
        for (int i = 0; i < m_shadeInfoList.Count; ++i)
        {
            ShadeInfo shadeInfo = m_shadeInfoList[i];
            if (!indexList.Contains(shadeInfo.shadeIndex))
            {
                indexList.Add(shadeInfo.shadeIndex);
                JObject shade = new JObject();
                shade.Add("id", shadeInfo.shadeIndex.ToString());
                shade.Add("product", shadeInfo.productName);
                shade.Add("shade", shadeInfo.shadeName);
                jsonShadeArray.Add(shade);
            }
        }

        return jsonShadeArray.ToString();
    }

    private class ShadeInfo
    {
        public Vector2 position;
        public string shadeName;
        public string productName;
        public string externalId;
        public int line;
        public int originIndex;
        public int shadeIndex;
    };
}
