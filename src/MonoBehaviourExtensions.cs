/*
 * Extension methods on MonoBehaviour that wrap Unity coroutines, so a caller can start a WWW or
 * UnityWebRequest download, or a delay, and get the outcome through callbacks. Each public method
 * hands its arguments to a private iterator and starts that iterator on the given behaviour. The
 * iterator waits on the request, then checks the error string. It passes either a converted result
 * to the callback or the error to the errback. The After methods wait on a yield instruction or a
 * frame count before running an action, and no state is shared between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;


public static class MonoBehaviourExtensions
{
	/// <summary>
	/// Starts the coroutine on this behaviour and returns at once. Because coroutines belong to the
	/// behaviour, deactivating its GameObject or destroying it stops the wait, and then neither
	/// callback is called.
	/// </summary>
	public static void Request(this MonoBehaviour monoBehaviour, WWW request, Action<WWW> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitResponse(request, callback, errback));
	
	/// <summary>
	/// As an iterator, this null check runs when the coroutine takes its first step, not when the
	/// iterator object is created.
	/// </summary>
	private static IEnumerator AwaitResponse(WWW request, Action<WWW> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		// Yielding the WWW object suspends the coroutine until the download finishes, whether it
		// succeeded or not.
		yield return request;
		
		// A null or empty error string counts as success. A null callback or errback silently
		// drops that outcome.
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestAssetBundle(this MonoBehaviour monoBehaviour, WWW request, Action<AssetBundle> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitAssetBundleResponse(request, callback, errback));
	
	private static IEnumerator AwaitAssetBundleResponse(WWW request, Action<AssetBundle> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.assetBundle); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestAudioClip(this MonoBehaviour monoBehaviour, WWW request, Action<AudioClip> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitAudioClipResponse(request, callback, errback));
	
	private static IEnumerator AwaitAudioClipResponse(WWW request, Action<AudioClip> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.GetAudioClip()); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestBytes(this MonoBehaviour monoBehaviour, WWW request, Action<byte[]> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitBytesResponse(request, callback, errback));
	
	private static IEnumerator AwaitBytesResponse(WWW request, Action<byte[]> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.bytes); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestMovieTexture(this MonoBehaviour monoBehaviour, WWW request, Action<MovieTexture> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitMovieTextureResponse(request, callback, errback));
	
	private static IEnumerator AwaitMovieTextureResponse(WWW request, Action<MovieTexture> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.GetMovieTexture()); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestText(this MonoBehaviour monoBehaviour, WWW request, Action<string> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitTextResponse(request, callback, errback));
	
	private static IEnumerator AwaitTextResponse(WWW request, Action<string> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.text); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestText(this MonoBehaviour monoBehaviour, UnityWebRequest request, Action<string> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitTextResponse(request, callback, errback));
	
	/// <summary>
	/// UnityWebRequest overload: the request is sent here, so the caller only configures it. The
	/// text is read from its download handler rather than from the request itself.
	/// </summary>
	private static IEnumerator AwaitTextResponse(UnityWebRequest request, Action<string> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		// Send starts the transfer and returns an operation that the coroutine waits on until the
		// request completes.
		yield return request.Send();
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.downloadHandler.text); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestTexture(this MonoBehaviour monoBehaviour, WWW request, Action<Texture2D> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitTextureResponse(request, callback, errback));
	
	private static IEnumerator AwaitTextureResponse(WWW request, Action<Texture2D> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.texture); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestTexture(this MonoBehaviour monoBehaviour, WWW request, Texture2D targetTexture, Action<Texture2D> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitTextureResponse(request, targetTexture, callback, errback));
	
	/// <summary>
	/// Fills a texture the caller already owns instead of creating a new one, so the callback
	/// receives the same instance that was passed in.
	/// </summary>
	private static IEnumerator AwaitTextureResponse(WWW request, Texture2D targetTexture, Action<Texture2D> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error))
		{
			// LoadImageIntoTexture replaces the contents of targetTexture with the downloaded
			// image before the callback sees it.
			request.LoadImageIntoTexture(targetTexture);
			if (callback != null) callback(targetTexture);
		}
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestReadOnlyTexture(this MonoBehaviour monoBehaviour, WWW request, Action<Texture2D> callback, Action<string> errback)
		=> monoBehaviour.StartCoroutine(AwaitReadOnlyTextureResponse(request, callback, errback));
	
	private static IEnumerator AwaitReadOnlyTextureResponse(WWW request, Action<Texture2D> callback, Action<string> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		// textureNonReadable yields a texture whose pixel data cannot be read back from script.
		if (string.IsNullOrEmpty(request.error)) { if (callback != null) callback(request.textureNonReadable); }
		else if (errback != null) errback(request.error);
	}
	
	
	public static void RequestXml(this MonoBehaviour monoBehaviour, WWW request, Action<XDocument> callback, Action<Exception> errback)
		=> monoBehaviour.StartCoroutine(AwaitXmlResponse(request, callback, errback));
	
	/// <summary>
	/// Unlike the string-error variants, errors reach errback as an Exception. A transport error
	/// string is wrapped in a new Exception, while a parse failure passes on the thrown exception
	/// itself.
	/// </summary>
	private static IEnumerator AwaitXmlResponse(WWW request, Action<XDocument> callback, Action<Exception> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request;
		
		if (string.IsNullOrEmpty(request.error))
		{
			if (callback != null)
			{
				// The try covers both parsing and the callback, so an exception thrown inside
				// callback is also routed to errback. When callback is null, the text is never
				// parsed.
				try { callback(XDocument.Parse(request.text)); }
				catch (Exception e) { if (errback != null) errback(e); }
			}
		}
		else if (errback != null) errback(new Exception(request.error));
	}
	
	
	public static void RequestXml(this MonoBehaviour monoBehaviour, UnityWebRequest request, Action<XDocument> callback, Action<Exception> errback)
		=> monoBehaviour.StartCoroutine(AwaitXmlResponse(request, callback, errback));
	
	private static IEnumerator AwaitXmlResponse(UnityWebRequest request, Action<XDocument> callback, Action<Exception> errback)
	{
		if (request == null) throw new ArgumentNullException("request");
		
		yield return request.Send();
		
		if (string.IsNullOrEmpty(request.error))
		{
			if (callback != null)
			{
				try { callback(XDocument.Parse(request.downloadHandler.text)); }
				catch (Exception e) { if (errback != null) errback(e); }
			}
		}
		else if (errback != null) errback(new Exception(request.error));
	}
	
	
	/// <summary>
	/// AfterSeconds and AfterFrame build a fresh WaitForSeconds or WaitForEndOfFrame on each call
	/// and share one iterator. WaitForEndOfFrame resumes at the end of the current frame, not in
	/// the next frame.
	/// </summary>
	public static void After(this MonoBehaviour monoBehaviour, YieldInstruction wait, Action action) => monoBehaviour.StartCoroutine(AwaitYieldInstruction(wait, action));
	public static void AfterSeconds(this MonoBehaviour monoBehaviour, float seconds, Action action) => monoBehaviour.StartCoroutine(AwaitYieldInstruction(new WaitForSeconds(seconds), action));
	public static void AfterFrame(this MonoBehaviour monoBehaviour, Action action) => monoBehaviour.StartCoroutine(AwaitYieldInstruction(new WaitForEndOfFrame(), action));
	
	private static IEnumerator AwaitYieldInstruction(YieldInstruction yieldInstruction, Action action)
	{
		yield return yieldInstruction;
		action();
	}
	
	
	public static void AfterFrames(this MonoBehaviour monoBehaviour, int frameCount, Action action) => monoBehaviour.StartCoroutine(AwaitFrames(frameCount, action));
	
	private static IEnumerator AwaitFrames(int frameCount, Action action)
	{
		// Each null yield resumes on the following frame, so a frameCount of 3 runs the action
		// three frames later. A zero or negative count skips the loop, and the action runs on the
		// coroutine's first step.
		for (int i = 0; i < frameCount; i++) yield return null;
		action();
	}
}
