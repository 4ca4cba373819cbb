/*
 * Reads the number of new private messages from a response dictionary, giving 0 when CheckRC
 * rejects the root or when "newMessagesCount" is missing, null or non-numeric.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    namespace GameSparks
    {
        public class ResponseGetNewPrivateMessagesCount : ResponseBase<ResponseGetNewPrivateMessagesCount>
        {
            public int Count;
            
            /// <summary>
            /// Constructor
            /// </summary>
            public ResponseGetNewPrivateMessagesCount()
                : base("scriptData", true)
            {
            }

            public override ResponseGetNewPrivateMessagesCount FromDefault()
            {
                this.Count = 0;
                return this;
            }

            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="dictRoot"></param>
            /// <returns></returns>
            public override ResponseGetNewPrivateMessagesCount FromJsonDict(Dictionary<string, object> dictRoot)
            {
                if(this.CheckRC(dictRoot) == false)
                    return this.FromDefault();

                object _obj;
                // A parsed value is kept as is, including a negative one. Only a failed lookup or
                // parse resets it to 0, and IsValid is still set afterwards.
                if(dictRoot.TryGetValue("newMessagesCount", out _obj) == false || _obj == null || int.TryParse(_obj.ToString(), out this.Count) == false)
                {
                    this.Count = 0;
                }

                this.IsValid = true;

                return this;
            }
        }
    }
}
