/*
 * Models a purchasable shop pack and deserializes a response that carries three pack lists.
 * ResponseGetPacks.FromJsonDict hands each list to _DeserializePacks, which builds one Pack per
 * entry and keeps only those whose Pack.FromJsonDict returns true, so malformed entries are
 * dropped instead of failing the whole response. The credits and promo lists force the pack type,
 * while the generic list reads it from each entry's "type" field. Pack uses -1 for counts and NaN
 * for discount to mean a value was not supplied, and ToString leaves out fields holding those
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Pack
{
    public string productId;
    public string shortCode;
    public int tiers;
    public float price = 0.0f;
    public bool IsValid = false;

    public VirtualGoodType type;

    /// <summary>
    /// -1 marks a count that was not supplied; ToString skips any count at -1.
    /// </summary>
    public int nbCredits = -1;
    public int nbGold = -1;
    public int nbTokens = -1;
    public int nbStickers = -1;
    public int nb = -1;

    /// <summary>
    /// NaN marks no discount. Any comparison with NaN is false, so ToString's discount &gt; -1
    /// check skips it.
    /// </summary>
    public float discount = float.NaN;


    public Pack()
    {
    }

    /// <summary>
    /// Copies every field except IsValid, which stays false in the copy.
    /// </summary>
    public Pack(Pack copy)
    {
        this.productId = copy.productId;
        this.shortCode = copy.shortCode;
        this.tiers = copy.tiers;
        this.price = copy.price;
        this.nbCredits = copy.nbCredits;
        this.nbGold = copy.nbGold;
        this.nbTokens = copy.nbTokens;
        this.nbStickers = copy.nbStickers;
        this.nb = copy.nb;
        this.discount = copy.discount;
        this.type = copy.type;
    }

    /// <summary>
    /// shortCode comes from the promo's trad field, and every count is 0 rather than -1, so
    /// ToString lists each count as 0.
    /// </summary>
    public Pack(PlayerDetails.PromoPack copy)
    {
        this.productId = copy.productId;
        this.shortCode = copy.trad;
        this.tiers = copy.tiers;
        this.price = copy.price;
        this.nbCredits = 0;
        this.nbGold = 0;
        this.nbTokens = 0;
        this.nbStickers = 0;
        this.nb = 0;
        this.discount = copy.discount;
        this.type = VirtualGoodType.promo;
    }

    public string DescLocalizationTag
    {
        get 
        { 
            // For example, shortCode "gold_s" gives "shop_desc_gold_s"; a null or empty shortCode
            // gives null.
            return string.IsNullOrEmpty(this.shortCode) ? null : string.Format("shop_desc_{0}", this.shortCode);
        }
    }

    public string LocalizedDesc
    {
        get
        {
            string localizationTag = this.DescLocalizationTag;
            // Returns an empty string, not null, when there is no tag or no TranslationManager
            // instance.
            if(string.IsNullOrEmpty(localizationTag))
                return string.Empty;

            TranslationManager translationManager = TranslationManager.Instance;
            if(translationManager == null)
                return string.Empty;

            return translationManager.Get(localizationTag, string.Empty, string.Empty);
        }
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot, VirtualGoodType initType = VirtualGoodType.none)
    {
        if(dictRoot == null)
            return false;

        object _obj;
        // code is optional, and an empty value is stored as null.
        if(dictRoot.TryGetValue("code", out _obj) == false || _obj == null || (this.shortCode = _obj.ToString()).Length == 0)
        {
            this.shortCode = null;
        }
        // price is required for every pack; without a parseable price the pack is rejected before
        // type is set.
        if(dictRoot.TryGetValue("price", out _obj) == false || _obj == null || float.TryParse(_obj.ToString(), out this.price) == false)
        {
            return false;
        }

        // A type passed by the caller takes precedence; the entry's "type" field is only read for
        // VirtualGoodType.none and must parse as a VirtualGoodType name or numeric value through
        // Enum.TryParse.
        this.type = initType;
        if(this.type == VirtualGoodType.none)
        {
            if(dictRoot.TryGetValue("type", out _obj) == false || _obj == null || Enum.TryParse(_obj.ToString(), out this.type) == false)
            {
                Debug.LogError(string.Format("[Pack][FromJsonDict] Could not find proper virtual good type"));
                return false;
            }
        }

        // Credits and promo packs require productId and tiers, and are rejected without them;
        // discount and the four counts are optional.
        if(this.type == VirtualGoodType.credits || this.type == VirtualGoodType.promo)
        {
            this.nb = -1;

            if(dictRoot.TryGetValue("productId", out _obj) == false || _obj == null || (this.productId = _obj.ToString()).Length == 0)
            {
                Debug.LogError(string.Format("[Pack][FromJsonDict] Could not find product id"));
                return false;
            }

            if(dictRoot.TryGetValue("tiers", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.tiers) == false)
            {
                Debug.LogError(string.Format("[Pack][FromJsonDict] Could not find proper tiers for credits pack"));
                return false;
            }

            if(dictRoot.TryGetValue("discount", out _obj) == false || _obj == null || float.TryParse(_obj.ToString(), out this.discount) == false)
            {
                this.discount = float.NaN;
            }

            if(dictRoot.TryGetValue("nbCredits", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.nbCredits) == false)
            {
                this.nbCredits = -1;
            }
            if(dictRoot.TryGetValue("nbGold", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.nbGold) == false)
            {
                this.nbGold = -1;
            }
            if(dictRoot.TryGetValue("nbTokens", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.nbTokens) == false)
            {
                this.nbTokens = -1;
            }
            if(dictRoot.TryGetValue("nbStickers", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.nbStickers) == false)
            {
                this.nbStickers = -1;
            }
        }
        else
        {
            // Other types clear productId, tiers, nbCredits and discount and keep only nb. nbGold,
            // nbTokens and nbStickers are not reset here, so a fresh Pack keeps their initial -1.
            this.productId = null;
            this.tiers = 0;
            this.nbCredits = -1;
            this.discount = float.NaN;

            if(dictRoot.TryGetValue("nb", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.nb) == false)
            {
                this.nb = -1;
            }

            // A magic pack holds at least one item: a missing, zero or negative nb becomes 1.
            if(this.type == VirtualGoodType.magic && nb <= 0)
            {
                this.nb = 1;
            }
        }

        _obj = null;
        return true;
    }

    public override string ToString()
    {
        StringBuilder _sbReturn = new StringBuilder("{");
        _sbReturn.AppendFormat("type : {0}", this.type).AppendFormat(", price : {0}", this.price);
        if(this.productId != null)
        {
            _sbReturn.AppendFormat(", productId : {0}", this.productId);
        }
        if(this.tiers > 0)
        {
            _sbReturn.AppendFormat(", tiers : {0}", this.tiers);
        }
        if(string.IsNullOrEmpty(this.shortCode) == false)
        {
            _sbReturn.AppendFormat(", code : {0}", this.shortCode);
        }
        if(this.nbCredits > -1)
        {
            _sbReturn.AppendFormat(", nbCredits : {0}", this.nbCredits);
        }
        if(this.nbGold > -1)
        {
            _sbReturn.AppendFormat(", nbGold : {0}", this.nbGold);
        }
        if(this.nbTokens > -1)
        {
            _sbReturn.AppendFormat(", nbTokens : {0}", this.nbTokens);
        }
        if(this.nbStickers > -1)
        {
            _sbReturn.AppendFormat(", nbStickers : {0}", this.nbStickers);
        }
        if(this.nb > -1)
        {
            _sbReturn.AppendFormat(", nb : {0}", this.nb);
        }
        if(this.discount > -1.0f)
        {
            _sbReturn.AppendFormat(", discount : {0}", this.discount);
        }

        return _sbReturn.Append("}").ToString();
    }
}

namespace Services
{
    namespace GameSparks
    {
        public class ResponseGetPacks: ResponseBase<ResponseGetPacks>
        {
            public Pack[] creditsPacks;
            public Pack[] promoPacks;
            public Pack[] packs;

            /// <summary>
            /// Concatenates credits, promo and generic packs, in that order, into a new array. All
            /// three arrays must be non-null, which holds once FromDefault or FromJsonDict has run.
            /// </summary>
            public Pack[] AllPacks
            {
                get
                {
                    List<Pack> allPacks = new List<Pack>(this.creditsPacks);
                    allPacks.AddRange(new List<Pack>(this.promoPacks));
                    allPacks.AddRange(new List<Pack>(this.packs));
                    return allPacks.ToArray();
                }
            }

            public ResponseGetPacks()
                : base("scriptData", true)
            {
            }

            public override ResponseGetPacks FromDefault()
            {
                this.creditsPacks = new Pack[0];
                this.promoPacks = new Pack[0];
                this.packs = new Pack[0];
                return this;
            }

            public override ResponseGetPacks FromJsonDict(Dictionary<string, object> dictRoot)
            {
                if(this.CheckRC(dictRoot) == false)
                    return this.FromDefault();

                // Each list is parsed on its own, so a missing list yields an empty array without
                // affecting the others; IsValid is set even when all three lists are empty.
                this._DeserializePacks(dictRoot, "creditsPacks", ref this.creditsPacks, VirtualGoodType.credits);
                this._DeserializePacks(dictRoot, "promoPacks", ref this.promoPacks, VirtualGoodType.promo);
                this._DeserializePacks(dictRoot, "packs", ref this.packs);

                this.IsValid = true;
                return this;
            }

            /// <summary>
            /// Replaces collection with the packs that parsed. A missing key, a value that is not
            /// List&lt;object&gt;, or an empty list each give an empty array.
            /// </summary>
            private void _DeserializePacks(Dictionary<string, object> dictRoot, string propertyName, ref Pack[] collection, VirtualGoodType virtualGoodType = VirtualGoodType.none)
            {
                object _obj;
                List<Pack> _packs;
                List<object> _list;
                Pack _pack;
                int _count;

                if(dictRoot.TryGetValue(propertyName, out _obj))
                {
                    if((_list = _obj as List<object>) != null)
                    {
                        if((_count = _list.Count) > 0)
                        {
                            _packs = new List<Pack>();
                            for(int numIndex = 0; numIndex < _count; numIndex++)
                            {
                                if((_obj = _list[numIndex]) == null)
                                    continue;

                                _pack = new Pack();
                                // A non-dictionary entry becomes null through the as cast, and
                                // Pack.FromJsonDict returns false for null, so such entries are
                                // skipped just like invalid ones.
                                if(_pack.FromJsonDict(_obj as Dictionary<string, object>, virtualGoodType) == false)
                                    continue;

                                _packs.Add(_pack);
                            }

                            collection = _packs.ToArray();
                            _packs.Clear();

                            return;
                        }
                    }
                }

                collection = new Pack[0];

                _obj = null;
                _packs = null;
                _list = null;
                return;
            }

            public override string ToString()
            {
                StringBuilder _sbResult = new StringBuilder("|_ packs : ");

                Pack[] _packs = this.AllPacks;
                int _nbCount = _packs.Length;
                Pack _pack;
                int _nbCurrentIndex = 0;
                for(int _nbIndex = 0; _nbIndex < _nbCount; _nbIndex++)
                {
                    _pack = _packs[_nbIndex];
                    if(_pack==null)
                        continue;
                    // Numbering counts only printed packs, so null entries leave no gaps in it.
                    _sbResult.Append("\n\t|_ ").Append(_nbCurrentIndex).Append(" : ").Append(_pack.ToString());
                    _nbCurrentIndex++;
                }
                if(_nbCurrentIndex == 0)
                {
                    _sbResult.Append("\n\t|_ none");
                }

                return _sbResult.ToString();
            }

        }
    }
}
