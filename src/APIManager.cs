/*
 * Sends JSON dictionaries to the server through a coroutine and hands each reply to a callback as
 * an APIResponse. With a GET, the payload goes into the URL path; with a POST, it goes into a form
 * body. Both carry an MD5-based serial. Before sending, the caller's dictionary is changed in
 * place: the session id ("dux") and a request counter ("rc") are added. The session id and the
 * counter are static, so all instances share them. The ETag and the send time belong to each
 * instance.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSONSS;

public class APIManager : MonoBehaviour {
  /// <summary>
  /// Zero means no session. It is set from the first reply that carries "dux" and cleared only by
  /// ResetDux.
  /// </summary>
  private static long _duxsession = 0;
  private string _ETag;
  private float _time;
  public delegate void _ResponseCallback(APIResponse r);
  public string Offset = "OFFSET_PLACEHOLDER";
  public string Server = "https://dux.example:10000";
  /// <summary>
  /// Post-incremented on each request with a non-null dictionary, so the first request sends rc 0,
  /// the next 1, and so on.
  /// </summary>
  private static int _reqcnt = 0;

  public void ResetDux() { _duxsession = 0; }

  void Awake() {
    if (!string.IsNullOrEmpty(CTSGlobals.API_URL)) {
      Server = CTSGlobals.API_URL;
    }
  }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

  /// <summary>
  /// Seconds since the last send. _time is zeroed when a reply arrives, so this reads 0 while idle.
  /// </summary>
  public float WaitTime {
    get {
      if (_time > 0) {
        return Time.time - _time;
      }

      return 0f;
    }
  }

  public void SendRequest(string url, IDictionary request,
      _ResponseCallback callback, object context = null) {

    // A "dux" the caller put in is kept, but "rc" is always overwritten below.
    if ((request != null) && (_duxsession != 0) && !request.Contains("dux")) {
      // append the last session id
      request.Add("dux", _duxsession);
    }

    if (request != null) {
      if (request.Contains("rc")) {
        request["rc"] = _reqcnt++;
      } else {
        request.Add("rc", _reqcnt++);
      }
    }
        
    _time = Time.time;
    StartCoroutine(_SendRequest(Server, url, request, context, callback));
  }
    
  public void PostRequest(string url, IDictionary post,
                          _ResponseCallback callback, object context = null) {
        
    if ((post != null) && (_duxsession != 0) && !post.Contains("dux")) {
      // append the last session id
      post.Add("dux", _duxsession);
    }

    if (post != null) {
      if (post.Contains("rc")) {
        post["rc"] = _reqcnt++;
      } else {
        post.Add("rc", _reqcnt++);
      }
    }
        
    _time = Time.time;
    StartCoroutine(_SendRequest(Server, url, post, context, callback, post:true));
  }
    
  /// <summary>
  /// The APIRequest keeps the relative url before it is rebuilt into the absolute one below.
  /// </summary>
  private IEnumerator _SendRequest(string server, string url, IDictionary request,
      object context, _ResponseCallback callback, bool post=false) {
    // setup async call
    APIRequest req = new APIRequest(url, request, post);

    // build url
    url = server + Uri.EscapeUriString(url);

    Dictionary<string, string> headers = new Dictionary<string, string>();
    headers.Add("Content-Type", "text/plain");
    if (_ETag != null) {
      headers.Add("ETag", _ETag);
    }

    byte[] postbytes = null;
    if (request != null) {
      // The serial hashes the JSON wrapped in Offset and "SS". It must be computed from the same
      // JSON that gets sent.
      string serial = SSTools.GetBase64dux(SSTools.GetMD5(Offset + "SS" + Json.Serialize(request) + Offset));
      byte[] b = Encoding.UTF8.GetBytes(Json.Serialize(request));
      // POST sends "data=" plus the base64 of the JSON and puts the serial in the query. GET turns
      // "/buyitem/" into server + "/buyitem/" + encodedJson + "/" + serial + "/".
      if (post) {
        postbytes = Encoding.UTF8.GetBytes(Json.Serialize(request));
        postbytes = Encoding.UTF8.GetBytes("data=" + SSTools.GetBase64(postbytes));
        url += "?serial=" + serial;
      } else {
        // Makes sure a slash separates the path from the encoded payload segment.
        if (url.LastIndexOf("/") != url.Length - 1) {
          url += "/";
        }
        url += SSTools.GetBase64dux(b) + "/" + serial + "/";
      }
    }

    if (CTSGlobals.Beta) Debug.Log("APIManager: " + url + ", send size=" + url.Length);

    using WWW w = new WWW(url, postbytes, headers);
    yield return w;
    _time = 0f;

    // check for errors; an empty reply or one that is not a JSON object fails the same way
    IDictionary reply = string.IsNullOrEmpty(w.error) ? Json.Deserialize(w.text) as IDictionary : null;
    // A transport error, a parse failure or a non-object reply all become status "fail", so
    // IsResponseSuccess is false. When only parsing failed, w.error may be empty.
    if (reply == null) {
      var error = new Dictionary<string, string>();
      error.Add("status", "fail");
      error.Add("error", "HTTP Error");
      error.Add("errorLong", w.error);
      if (callback != null) callback(new APIResponse(error, context, callback, req));
      yield break;
    }

    string result = w.text;
    // The ETag is remembered and sent back as a header on this instance's later requests.
    if (w.responseHeaders.ContainsKey("ETag")) {
      _ETag = w.responseHeaders["ETag"];
    }

    if (CTSGlobals.Beta) Debug.Log("APIManager: recv size=" + w.size + ", data=" + w.text);

    if (result != null && result.Length > 0) {
      APIResponse resp = new APIResponse(reply, context, callback);
      // A session id is adopted only while none is held, so later replies cannot replace it.
      if ((_duxsession == 0) && (resp.Dict != null) && resp.Dict.Contains("dux")) {
        _duxsession = SSTools.GetDictLong("dux", resp.Dict);
      }

      if (callback != null) callback(resp);
    }
  }
}
