/*
 * Keeps each race course of a response as its own JSON string and indexes it both by numeric id
 * and by description. FromJsonDict re-serializes every dictionary in the "res" list with MiniJSON
 * into JsonList. It keeps a parallel list of the source dictionaries, so position i in both lists
 * refers to the same course, and then fills CollectionById and CollectionByDesc with those
 * positions. GetJsonById and GetJsonByDescription resolve a key to its position and return the
 * stored JSON, or null when the key is unknown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    namespace GameSparks
    {
        [Serializable]
        public class ResponseGetRaceCourses : ResponseBase<ResponseGetRaceCourses>
        {
            public List<string> JsonList = new List<string>();
            public Dictionary<int, int> CollectionById = new Dictionary<int, int>();
            public Dictionary<string, int> CollectionByDesc = new Dictionary<string, int>();

            /// <summary>
            /// Constructor
            /// </summary>
            public ResponseGetRaceCourses()
                : base("scriptData", true)
            {
            }

            public string GetJsonById(int id)
            {
                int index;
                if(this.CollectionById.TryGetValue(id, out index) == false)
                    return null;

                // Guards against an index map that is out of step with JsonList, returning null
                // instead of throwing.
                if(index < 0 || index >= this.JsonList.Count)
                    return null;

                return this.JsonList[index];
            }

            public string GetJsonByDescription(string description)
            {
                int index;
                if(this.CollectionByDesc.TryGetValue(description, out index) == false)
                    return null;

                if(index < 0 || index >= this.JsonList.Count)
                    return null;

                return this.JsonList[index];
            }

            public override ResponseGetRaceCourses FromDefault()
            {
                this.JsonList = new List<string>();
                this.CollectionById = new Dictionary<int, int>();
                this.CollectionByDesc = new Dictionary<string, int>();
                return this;
            }

            public override ResponseGetRaceCourses FromJsonDict(Dictionary<string, object> dictRoot)
            {
                // A rejected root or a missing "res" key resets to empty collections without
                // setting IsValid.
                if(this.CheckRC(dictRoot) == false || dictRoot.ContainsKey("res") == false)
                    return this.FromDefault();

                List<object> data = dictRoot["res"] as List<object>;
                int _nbCount;
                if(data==null || (_nbCount = data.Count) == 0)
                {
                    return this.FromDefault();
                }

                this.JsonList = new List<string>();
                Dictionary<string, object> _dictRaceCourse;
                List<Dictionary<string, object>> dictRaceCourses = new List<Dictionary<string, object>>();
                object _objItem;
                string _strJsonString;
                for(int _nbIndex = 0; _nbIndex < _nbCount; _nbIndex++)
                {
                    if((_objItem = data[_nbIndex]) == null)
                        continue;

                    if((_dictRaceCourse = _objItem as Dictionary<string, object>) == null)
                    {
                        continue;
                    }

                    // Entries that are null, not dictionaries, or serialize to an empty string are
                    // dropped before indexing, so stored positions count kept entries only.
                    if(string.IsNullOrEmpty(_strJsonString = MiniJSON.Json.Serialize(_objItem)))
                        continue;
                    
                    this.JsonList.Add(_strJsonString);
                    dictRaceCourses.Add(_dictRaceCourse);
                }

                if((_nbCount = this.JsonList.Count) == 0)
                    return this.FromDefault();
                
                this.CollectionById = new Dictionary<int, int>();
                this.CollectionByDesc = new Dictionary<string, int>();
                {
                    int _nbId;
                    string _strDescription;
                    for(int nbIndex = 0; nbIndex < _nbCount; nbIndex++)
                    {
                        _strJsonString = this.JsonList[nbIndex];
                        if(dictRaceCourses[nbIndex] == null)
                        {
                            continue;
                        }
                        _dictRaceCourse = dictRaceCourses[nbIndex];
                        // A course without a numeric _id goes into neither map, and with duplicate
                        // ids or descriptions the later course wins. For example, the single
                        // course {_id:"3", description:"Bay"} gives JsonList[0], CollectionById[3]
                        // = 0 and CollectionByDesc["Bay"] = 0.
                        if(_dictRaceCourse.TryGetValue("_id", out _objItem) == false || _objItem == null || int.TryParse(_objItem.ToString(), out _nbId) == false)
                        {
                            continue;
                        }
                        this.CollectionById[_nbId] = nbIndex;

                        if(_dictRaceCourse.TryGetValue("description", out _objItem) == false || _objItem == null || string.IsNullOrEmpty(_strDescription = _objItem.ToString()))
                        {
                            continue;
                        }
                        this.CollectionByDesc[_strDescription] = nbIndex;
                    }
                }

                // The response is only valid when at least one course has an id and at least one
                // has a description; otherwise all three collections are cleared.
                if(this.CollectionById.Count == 0 || this.CollectionByDesc.Count == 0)
                {
                    return this.FromDefault();
                }

                this.IsValid = true;

                return this;
            }
        }
    }
}
