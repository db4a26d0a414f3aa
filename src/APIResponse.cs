/*
 * Wraps a decoded reply dictionary. At construction it copies the keys status, action, data,
 * error, errorLong and token into fields, and a missing key leaves its field null. String keys are
 * read with "as string", so a non-string value also becomes null, while data keeps any object.
 * Request is set only on responses built for failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class APIResponse {
  private IDictionary _dict;
  private string _status;
  private string _action;
  private string _error;
  private string _error_description;
  private object _data;
  private string _token;
  private object _context;
  private APIRequest _request;
  private APIManager._ResponseCallback _callback;

  public APIResponse(IDictionary dict, object context,
      APIManager._ResponseCallback callback=null, APIRequest req=null) {
    _request = req;
    _dict = dict;
    _context = context;
    _callback = callback;

    // The dictionary must be non-null, because every lookup dereferences it.
    if (_dict.Contains("status")) {
      _status = _dict["status"] as string;
    }

    if (_dict.Contains("action")) {
      _action = _dict["action"] as string;
    }

    if (_dict.Contains("data")) {
      _data = _dict["data"];
    }

    if (_dict.Contains("error")) {
      _error = _dict["error"] as string;
    }

    if (_dict.Contains("errorLong")) {
      _error_description = _dict["errorLong"] as string;
    }

    if (_dict.Contains("token")) {
      _token = _dict["token"] as string;
    }
  }

  public APIRequest Request { get { return _request; } }
  public APIManager._ResponseCallback Callback { get { return _callback; } }
  public IDictionary Dict { get { return _dict; } }
  public string Action { get { return _action; } }
  public object Data { get { return _data; } }
  public string Error { get { return _error; } }
  public string ErrorDescription { get { return _error_description; } }
  public string Status { get { return _status; } }
  public string Token { get { return _token; } }
  public object Context { get { return _context; } }

  /// <summary>
  /// Exact, case-sensitive match on "ok"; a missing status counts as failure.
  /// </summary>
  public bool IsResponseSuccess() {
    return _status == "ok";
  }
}
