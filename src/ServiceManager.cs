/*
 * Creates and drives service requests. Init fixes the base URL, and every public Call variant
 * funnels into _Call. _Call builds a ServiceCaller<T> from ServiceArgument values, may answer from
 * a URL-keyed cache of recent callers, subscribes the callback and starts the request. Update
 * polls the pending callers and drops each one from the pending list once it is loaded. Cached
 * callers stay in m_servicesCache for reuse.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// IsVar makes an argument a query variable that may still be left out of the checksum. Otherwise
/// it is a checksum-only key when IsInChecksum is true, and it is dropped when IsInChecksum is
/// false.
/// </summary>
public class ServiceArgument {
    public string Name;
    public object Value;
    public bool IsVar;
    public bool IsInChecksum = true;
    public ServiceArgument(string name, object value, bool isVar = false, bool isInChecksum = true) {
        Name = name;
        Value = value;
        IsVar = isVar;
        IsInChecksum = isInChecksum;
    }
    public bool IsKey {
        get {
            return IsInChecksum && ! IsVar;
        }
    }
}

public class ServiceManager : Singleton<ServiceManager>
{
    private bool isInProduction;
    private string m_baseUrl;
    /// <summary>
    /// Callers still pending; Update removes each one once it reports IsLoaded.
    /// </summary>
    private List<IServiceCaller> m_services = new List<IServiceCaller>();
    /// <summary>
    /// Holds the latest caller for each cache key. Entries are overwritten but never removed.
    /// </summary>
    private Dictionary<string, IServiceCaller> m_servicesCache = new Dictionary<string, IServiceCaller>();

    /// <summary>
    /// Updates only callers that are still loading. Loaded callers are removed in a second pass so
    /// the indexed loop never sees the list shrink.
    /// </summary>
    private void Update() {
        List<IServiceCaller> loadedItems = new List<IServiceCaller>();
        int i;
        int count = m_services.Count;
        IServiceCaller sc;
        for(i=0; i<count; i++) {
            sc = m_services[i];
            if(sc.IsLoading) {
                sc.Update();
            }
            if(sc.IsLoaded) {
                loadedItems.Add(sc);
            }
        }
        count = loadedItems.Count;
        for(i=0; i<count; i++) {
            sc = loadedItems[i];
            m_services.Remove(sc);
        }
    }

    /// <summary>
    /// With a prefix, the base becomes prefix + path; otherwise the portal URL for the chosen
    /// environment supplies the prefix. isInProd also drives the two static URL getters.
    /// </summary>
    public void Init(string baseUrl = "/core/Service/ServiceCaller.php", string baseUrlPrefix = null, bool isInProd = false) {
        isInProduction = isInProd;
        m_baseUrl = (baseUrlPrefix != null) ? baseUrlPrefix + baseUrl : Constants.GetPortalURL(isInProd) + baseUrl;
    }

    //
    // Get Current Portal URL origine, for client web browser redirection.
    //
    public static string GetCurrentPortalUrl(){
        // Returns an empty string when no instance exists. Otherwise it picks the production or
        // development origin from the flag passed to Init.
        string url = string.Empty;
        if(Instance != null){
            url = (Instance.isInProduction) ? "https://www.talriria.com" : "https://www-dev.talriria.com";
        }
        return  url;
    }
    //
    // Get Current Game URL origine, for client web browser redirection. 
    //
    public static string GetCurrentGamelUrl(){
        // Follows the same rule as GetCurrentPortalUrl, but for the game origin.
        string url = string.Empty;
        if(Instance != null){
            url = (Instance.isInProduction) ? "https://inshore.talriria.com" : "https://inshore-dev.talriria.com";
        }
        return  url;
    }

    //
    // Services override base URL
    //

    public void CallOverrideUrl<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, string overrideBaseUrl, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        // Uses overrideBaseUrl instead of m_baseUrl, so it works even before Init.
        _Call<T>(serviceName, serviceCallback, false, 0, overrideBaseUrl, null, null, args);
    }

    public void CallOverrideUrlPost<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, string overrideBaseUrl, string postContent = null, string postContentRawChecksum = null, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        _Call<T>(serviceName, serviceCallback, false, 0, overrideBaseUrl, postContent, postContentRawChecksum, args);
    }

    /// <summary>
    /// Caching still requires a positive callRateS. With the default 0, this behaves like
    /// CallOverrideUrl.
    /// </summary>
    public void CallOverrideUrlCached<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, int callRateS = 0, string overrideBaseUrl = null, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        _Call<T>(serviceName, serviceCallback, true, callRateS, overrideBaseUrl, null, null, args);
    }

    //
    // Services
    //

    public void Call<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        _Call<T>(serviceName, serviceCallback, false, 0, null, null, null, args);
    }

    public void CallCached<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, int callRateS = 0, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        // With callRateS at 0 or below, no cache lookup happens and this acts like Call.
        _Call<T>(serviceName, serviceCallback, true, callRateS, null, null, null, args);
    }

    public void CallPost<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, string postContent = null, string postContentRawChecksum = null, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        _Call<T>(serviceName, serviceCallback, false, 0, null, postContent, postContentRawChecksum, args);
    }

    public void CallPostCached<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, int callRateS = 0, string postContent = null, string postContentRawChecksum = null, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        _Call<T>(serviceName, serviceCallback, true, callRateS, null, postContent, postContentRawChecksum, args);
    }

    /// <summary>
    /// Fails with a log message only when neither base URL is available. Otherwise one new caller
    /// is built per call, even when a cached response ends up answering it.
    /// </summary>
    private void _Call<T>(string serviceName, ServiceCaller<T>.SignalOnServiceResponseHandler serviceCallback, bool shouldCache=false, int callRateS = 0, string overrideBaseUrl = null, string postContent = null, string postContentRawChecksum = null, params ServiceArgument[] args) where T:ServiceResponseBase, new() {
        if(overrideBaseUrl == null && m_baseUrl == null) {
            // class was not initialized with proper base url
            Debug.LogError("No proper base URL set, did you miss calling Init method?");
            return;
        }
        // shouldLogErrors is not passed, so this caller logs no request or parse errors.
        ServiceCaller<T> sc = new ServiceCaller<T>((overrideBaseUrl != null) ? overrideBaseUrl : m_baseUrl, serviceName);
        ServiceArgument arg;
        int i;
        int count = args.Length;
        for(i=0; i<count; i++) {
            arg = args[i];
            // Null arguments and null values are skipped. Arguments that are neither vars nor in
            // the checksum fall through both branches and are dropped.
            if(arg == null || arg.Value == null) {
                continue;
            } else if(arg.IsVar) {
                // shouldEscape stays false, so string values go in unescaped apart from the space
                // replacement in CurrentURL.
                sc.AddVar(arg.Name, arg.Value, arg.IsInChecksum);
            } else if(arg.IsKey) {
                sc.AddKey(arg.Name, arg.Value);
            }
        }
        // Called every time, so a null postContent keeps the request a GET, and the content type
        // stays application/xml.
        sc.SetContent(postContent, postContentRawChecksum);
        // A non-positive rate turns caching off, so m_servicesCache is never read or written for
        // such calls.
        if(callRateS <= 0) {
            shouldCache = false;
        }
        if(shouldCache) {
            string cacheId = sc.CurrentURL;
            // The checksum is cut off the cache key, so calls differing only in key-only arguments
            // or content checksum share an entry; the post content is part of the key.
            int checkIndex = cacheId.LastIndexOf("&checksum=");
            if(checkIndex > -1) {
                cacheId = cacheId.Substring(0, checkIndex);
            }
            // For example, "base?service=s&a=1&checksum=abc" with body "<x/>" gives the key
            // "base?service=s&a=1<x/>". A null body appends nothing.
            cacheId += postContent;
            // The as cast yields null when the cached caller has a different T, so that entry is
            // treated as absent and replaced.
            ServiceCaller<T> previous = (m_servicesCache.ContainsKey(cacheId)) ? m_servicesCache[cacheId] as ServiceCaller<T> : null;
            if(previous != null) {
                long tsS = previous.LastCallTimeStampS;
                if(tsS > 0) {
                    long nowTimestampS = TimeUtils.UnixTimeStampNowByTicks;
                    long diff = nowTimestampS - tsS;
                    // For example, with callRateS 60 a caller started 20 s ago is reused, while
                    // one started 60 s or more ago is replaced by a new request.
                    if(diff < callRateS) {
                        // A finished caller whose response is null is not reused; the call falls
                        // through and issues a new request.
                        if(previous.IsLoaded && previous.ServiceResponse != null) {
                            if(serviceCallback != null) {
                                serviceCallback(previous.ServiceResponse);
                            }
                            return;
                        } else if(previous.IsLoading) {
                            // A still-running earlier request within the window answers this call
                            // too.
                            if(serviceCallback != null) {
                                previous.SignalOnServiceResponse += serviceCallback;
                            }
                            return;
                        }
                    }
                }
            }
            // Replaces any older entry, including one whose window expired or whose response was
            // null.
            m_servicesCache[cacheId] = sc;
        }
        if(serviceCallback != null) {
            sc.SignalOnServiceResponse += serviceCallback;
        }
        // Added before Load, and Load makes IsLoading true, so the next Update polls it.
        m_services.Add(sc);
        sc.Load();
    }
}
