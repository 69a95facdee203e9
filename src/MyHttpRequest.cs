/*
 * Sends one HTTP request through Unity's WWW and reports the body or the error through callbacks.
 * The class is not a MonoBehaviour, so _send creates a temporary GameObject with a TempObject
 * component, which runs the processSend coroutine and forwards its Update to this instance. Update
 * adds frame time and reports a timeout while the request is in flight. Both the finished path and
 * the timeout path end in reset, which stops the coroutine, destroys the helper object and clears
 * the callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MyHttpRequest
{
	const bool DEBUG_LOG = false;
	/// <summary>
	/// Seconds, measured with Time.deltaTime in Update.
	/// </summary>
	const float TIMEOUT = 7f;

	public delegate void OnResponseDelegate(string responsedData);
	public OnResponseDelegate onResponseCB;
	public delegate void OnErrorDelegate(string errorMsg);
	public OnErrorDelegate onErrorCB;


	IEnumerator currCoroutine;
	string url;
	string postData;
	float elapsedTime;
	bool bConnecting = false;
	TempObject _tempObj;

	public static MyHttpRequest getInstance()
	{
		MyHttpRequest _instance;
		_instance = new MyHttpRequest ();
		return _instance;
	}

	/// <summary>
	/// Each call builds a fresh instance, so the busy check in _send never blocks the static path.
	/// </summary>
	public static void send(string aUrl, string aPostData, OnResponseDelegate aCallback, OnErrorDelegate aErrorCB = null)
	{
		MyHttpRequest sender = getInstance ();
		sender._send (aUrl, aPostData, aCallback, aErrorCB);
	}

	public void _send(string aUrl, string aPostData, OnResponseDelegate aCallback, OnErrorDelegate aErrorCB = null)
	{
		// currCoroutine is non-null from here until reset, so a reused instance refuses a second
		// request while one is running.
		if (currCoroutine == null) {
			url = aUrl;
			postData = aPostData;
			onResponseCB = aCallback;
			onErrorCB = aErrorCB;
			elapsedTime = 0;

			currCoroutine = processSend ();

			// This class is not a MonoBehaviour, so a temporary GameObject hosts the coroutine and
			// calls Update each frame; reset destroys it.
			GameObject tempObj = new GameObject ("Temp Object for Http Request");
			_tempObj = tempObj.AddComponent<TempObject> ();
			_tempObj.updateCB = Update;
			_tempObj.StartCoroutine (currCoroutine);

		} else {
			Utils.logWarning ("there is a coroutine processing...");
		}
	}

	void Update()
	{
		elapsedTime += Time.deltaTime;
		// The check needs bConnecting, which processSend sets when it starts, and reset then stops
		// the coroutine so the response callback never fires after a timeout.
		if (elapsedTime > TIMEOUT && bConnecting == true) {
			Utils.logWarning ("connection timeout! url: " + url);

			if (onErrorCB != null) {
				onErrorCB ("timeout!");
			}

			reset ();
		}
	}

	void reset()
	{
		if (_tempObj != null && currCoroutine != null) {
			_tempObj.StopCoroutine (currCoroutine);
			currCoroutine = null;
			UnityEngine.Object.Destroy (_tempObj.gameObject);
		}

		onResponseCB = null;
		onErrorCB = null;
		elapsedTime = 0;
		bConnecting = false;
		postData = null;
	}


	IEnumerator processSend()
	{
		bConnecting = true;

		WWW request = null;
		// Non-null post data makes this a POST, and a null value makes it a plain GET.
		if (postData != null) {
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding ();

			Dictionary<String, String> postHeader = new Dictionary<String, String>();
			postHeader.Add("Content-Type", "text/json");
			// Content-Length counts UTF-8 bytes, not characters, so "é" counts as 2.
			postHeader.Add("Content-Length", encoding.GetByteCount(postData).ToString());

			request = new WWW(url, encoding.GetBytes(postData), postHeader);
		} else {
			request = new WWW (url);
		}

		yield return request;

		if (request.error != null) {
			Utils.logWarning ("there is an error: " + request.error);

			if (onErrorCB != null) {
				onErrorCB (request.error);
			}
		} else {
			if (onResponseCB != null) {
				onResponseCB (request.text);
			}
		}

		// Whatever the outcome, the helper object is destroyed and the state is cleared, so _send
		// can be called again on this instance.
		reset ();
	}


}
