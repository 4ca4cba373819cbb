/*
 * Sends an in-app purchase receipt for checking and ties the answer back to the Unity IAP Product
 * that was bought. The constructor does all the work: it keeps the product and callback, decides
 * from which arguments are non-empty whether the receipt is Google Play or iOS, attaches the
 * shortCode and product id as script data, and sends the matching GameSparks buy-goods request
 * with _OnRequestCallback as its handler. Problems found before sending reach the caller as a null
 * response through _OnError. _GetResponse sets the product on a parsed response that carries a
 * purchased pack.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Services.GameSparks
{
    public class RequestVerifyReceipt : RequestBase<ResponseVerifyReceipt>
    {
        /// <summary>
        /// The product of this purchase, read back in _GetResponse to fill in the response.
        /// </summary>
        private Product m_product;

        /// <summary>
        /// No base constructor arguments are given, so RequestBase's parameterless constructor runs
        /// before this body.
        /// </summary>
        public RequestVerifyReceipt(Action<ResponseVerifyReceipt> callback, string android_signature, string android_signedData, string ios_receipt, string shortCode, Product product, Action<ResponseVerifyReceipt> RCErrorHandler = null, Action<ResponseVerifyReceipt> GSErrorHandler = null)
        {
            m_product = product;
            // Set before any check so that _OnError can reach the caller even on the earliest
            // failure.
            m_callback = callback;

            bool iOS = !string.IsNullOrEmpty(ios_receipt);
            // Android needs both the signature and the signed data. For example, a signature with
            // an empty signedData does not count as Android.
            bool Android = !string.IsNullOrEmpty(android_signedData) && !string.IsNullOrEmpty(android_signature);

            if (iOS && Android)
            {
                _OnError("both iOS and Android data are passed, which is wrong");
                return;
            }

            GSRequestData gsData = new GSRequestData();            
            gsData.AddString("code",shortCode);
            // product must be non-null from here, because its definition id is read. The
            // both-platforms case above returns before reaching this line.
            gsData.AddString("productId", product.definition.id);

            if (Android)
            {              
                var req = new GooglePlayBuyGoodsRequest().
                    SetSignature(android_signature).
                    SetSignedData(android_signedData);
                
                req.SetScriptData(gsData);
                req.Send(_OnRequestCallback);
                return;
            }
            if (iOS)
            {  
                
                // Fixed at false, so every iOS receipt is sent with sandbox off.
                bool useSandbox = false;                
                var req = new IOSBuyGoodsRequest().
                    SetReceipt(ios_receipt).
                    SetSandbox(useSandbox);
                
                req.SetScriptData(gsData);
                req.Send(_OnRequestCallback);
                return;
            }       
            // Reached when neither platform's data is complete, for example when all three strings
            // are empty.
            _OnError("no proper iOS nor Android data passed");
        }          
        
        public static RequestVerifyReceipt Call(Action<ResponseVerifyReceipt> callback, string android_signature, string android_signedData, string ios_receipt, string shortCode, Product product, Action<ResponseVerifyReceipt> RCErrorHandler = null, Action<ResponseVerifyReceipt> GSErrorHandler = null)
        {                       
            return new RequestVerifyReceipt(callback, android_signature, android_signedData, ios_receipt, shortCode, product, RCErrorHandler, GSErrorHandler);
        }

        private void _OnError(string msg)
        {
            if(msg != null && msg.Length > 0)
                Debug.LogErrorFormat("[RequestVerifyReceipt] <color=#ff0000ff>{0}</color>", msg);
            // The callback receives null, so it has to treat a null response as failure.
            m_callback?.Invoke(null);
            
        }

        protected override ResponseVerifyReceipt _GetResponse(GSTypedResponse response)
        {
            // The base parses the response first. The product is attached only when a pack was
            // bought; otherwise Product keeps whatever the base left.
            ResponseVerifyReceipt result = base._GetResponse(response);

            if (result != null && result.PurchasedPack != null)
            {
                result.Product = m_product;
            }

            return result;
        }
    }
}
