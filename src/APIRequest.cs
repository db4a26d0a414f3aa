/*
 * Immutable record of a request's relative URL, payload dictionary and POST flag; it is attached
 * to responses built for failed calls.
 */
using System.Collections;
using System.Collections.Generic;

public class APIRequest {
  private IDictionary _data;
  private string _url;
  private bool _post;

  public APIRequest(string url, IDictionary data, bool post) {
    _url = url;
    _data = data;
    _post = post;
  }

  public string Url { get { return _url; } }
  public IDictionary Data { get { return _data; } }
  public bool Post { get { return _post; } }
}
