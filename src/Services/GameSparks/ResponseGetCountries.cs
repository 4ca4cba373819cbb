/*
 * Parses the country list. ResponseGetCountries reads the res array and keeps each entry that
 * DataCountry.FromJsonDict accepts, where a country needs an _id, a name and an IOC code. ToString
 * prints one country per line.
 */
using System.Collections.Generic;
using System.Text;

public struct DataCountry
{
    public string _id;
    public string name;
    public string ioc;


    public DataCountry FromDefault()
    {
        _id = null;
        name = null;
        ioc = null;
        return this;
    }

    /// <summary>
    /// Returns false as soon as one of the three keys is missing or null, leaving the fields read
    /// so far. The caller only adds entries that return true.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return false;

        FromDefault();
        object obj;

        if (dictRoot.TryGetValue("_id", out obj) && obj != null)
            _id = obj.ToString();
        else return false;

        if (dictRoot.TryGetValue("name", out obj) && obj != null)
            name = obj.ToString();
        else return false;

        if (dictRoot.TryGetValue("IOC", out obj) && obj != null)
            ioc = obj.ToString();
        else return false;

        obj = null;
        return true;
    }

    public override string ToString()
    {
        return new StringBuilder("_id : ").Append(_id).Append(", name : ").Append(name).Append(", IOC : ").Append(ioc).ToString();
    }
}

namespace Services.GameSparks
{
    public class ResponseGetCountries : ResponseBase<ResponseGetCountries>
    {
        public List<DataCountry> Data;


        public ResponseGetCountries() : base("scriptData", true) { }

        /// <summary>
        /// Replaces Data with a new empty list instead of clearing the old one, so a list handed
        /// out earlier is not emptied by this call.
        /// </summary>
        public override ResponseGetCountries FromDefault()
        {
            Data = new List<DataCountry>();

            return this;
        }

        public override ResponseGetCountries FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot)) return FromDefault();

            List<object> listData = dictRoot["res"] as List<object>;
            if (listData == null || listData.Count == 0)
                return FromDefault();

            Data = new List<DataCountry>();
            // A null element passes the cast and is then rejected by DataCountry.FromJsonDict.
            foreach (Dictionary<string, object> dictData in listData)
            {
                DataCountry data = new DataCountry();
                if (data.FromJsonDict(dictData)) Data.Add(data);
            }

            // The response is valid once res is non-empty, even if no entry passed the country
            // check.
            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("Countries : ");
            int c = Data == null ? 0 : Data.Count;

            if (c > 0)
            {
                for (int i = 0; i < c; i++)
                {
                    sb.Append("\n\t").Append(Data[i].ToString());
                }
            }
            else
            {
                sb.Append("\n\tnone");
            }

            return sb.ToString();
        }
    }
}
