/*
 * Describes one multiple-choice question that is fetched from a server by image paths, and builds
 * a MultipleChoiceQuestion whose textures fill in as downloads finish. Each load path first
 * creates 4x4 placeholder textures and gives them to MultipleChoiceQuestion, then downloads each
 * image into its own placeholder. The two simpler Load overloads run a coroutine that counts
 * finished requests, failures included, and calls back once the count reaches zero. The timed
 * overload retries each failed image until its Timer stops, then reports either the finished
 * question or the URLs still missing. LoadJournal requests the journal for this question's pack
 * and skill.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public struct RemoteMultipleChoiceQuestion {

	public int packID;

	public int skillID;


	public int questionID;

	public string questionPath;
	public int[] answerIDs;
	public string[] choicePaths;
	public int correctAnswerID;
	public string textureUrlFormat;


	public RemoteMultipleChoiceQuestion(
		int packID, int skillID, int questionID, string questionPath, int correctID, int[] answerIDs, string[] choicePaths, 
		string textureUrlFormat
	) {
		this.packID = packID;
		this.skillID = skillID;

		this.questionID = questionID;
		this.questionPath = questionPath;
		this.answerIDs = answerIDs;
		this.choicePaths = choicePaths;
		this.correctAnswerID = correctID;
		this.textureUrlFormat = textureUrlFormat;
	}

	public void Load (
		MonoBehaviour loadingBehavior,
		Action<MultipleChoiceQuestion> onLoad
	) {
		loadingBehavior.StartCoroutine(
			AwaitQuestion(".png", ".png", loadingBehavior, onLoad)
		);
	}

	public void Load (
		int questionTextureHeight, int answerTextureHeight,
		MonoBehaviour loadingBehavior, 
		Action<MultipleChoiceQuestion> onLoad
	) {
		// A height of 256 gives the suffix "_256h.png", the same naming the timed overload builds
		// with string.Format.
		loadingBehavior.StartCoroutine(
			AwaitQuestion(
				string.Format("_{0}h.png", questionTextureHeight), string.Format("_{0}h.png", answerTextureHeight),
				loadingBehavior, onLoad
			)
		);
	}

	// Keep requesting the question's textures until all have loaded or the timeout is hit.
	public void Load (
		int questionTextureHeight, int answerTextureHeight,
		MonoBehaviour loadingBehavior, Timer timeoutTimer, 
		Action<MultipleChoiceQuestion> callback, Action<List<string>> errback
	) {
		// Holds the URLs that have not loaded yet; each success removes its own URL. For example,
		// a question with 3 choices starts with 4 URLs, and the callback fires when the last one
		// is removed.
		List<string> remainingTextureURLs = new List<string>(choicePaths.Length + 1);

		Texture2D[] standinTextures = new Texture2D[choicePaths.Length];
		for (int i = 0; i < standinTextures.Length; i ++) {
			standinTextures[i] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
		}
		MultipleChoiceQuestion question = new MultipleChoiceQuestion(
			questionID,
			new Texture2D(4, 4, TextureFormat.ARGB32, false),
			correctAnswerID,
			answerIDs,
			standinTextures
		);

		// This overload always appends the height suffix: a questionPath of "q12" and a height of
		// 256 give "q12_256h.png".
		string questionURL = string.Format("{0}_{1}h.png", questionPath, questionTextureHeight);
		remainingTextureURLs.Add(questionURL);

		// The retry predicate is checked after each failure. Once the timer has stopped, a failed
		// request ends in the onCancel action passed here, which does nothing.
		RecursivelyRequestTexture(
			questionURL, loadingBehavior,
			question.question, 
			() => !timeoutTimer.IsStopped,  // do not retry the question if the timeout was hit
			texture => {
				remainingTextureURLs.Remove(questionURL);

				if (remainingTextureURLs.Count == 0) { 
					timeoutTimer.Pause();
					callback(question);
				}
			},
			() => {}
		);

		for (int i = 0; i < choicePaths.Length; i ++) {
			// answerURL is declared inside the loop body, so each success handler removes its own
			// URL, not the last one the loop built.
			string answerURL = string.Format("{0}_{1}h.png", choicePaths[i], answerTextureHeight);
			remainingTextureURLs.Add(answerURL);
			
			RecursivelyRequestTexture(
				answerURL, loadingBehavior,
				question.answers[i], 
				() => !timeoutTimer.IsStopped,
				texture => {
					remainingTextureURLs.Remove(answerURL);

					if (remainingTextureURLs.Count == 0) { 
						timeoutTimer.Pause();
						callback(question); 
					}
				},
				() => {}
			);
		}

		// The handler receives the live list, so errback names only the URLs still missing when
		// the timer stops. Each call to this overload adds one more handler to the Timer passed
		// in.
		timeoutTimer.Stopped += (sender, e) => errback(remainingTextureURLs);
		timeoutTimer.StartOver();
	}

	/// <summary>
	/// After each failure it creates a new WWW for the same URL and tries again while shouldRetry
	/// returns true. That predicate is the only limit on retries.
	/// </summary>
	private static void RecursivelyRequestTexture (
		string url,
		MonoBehaviour loadingBehaviour, Texture2D targetTexture,
		Func<bool> shouldRetry,
		Action<Texture2D> onLoad, Action onCancel
	) {
		WWW www = new WWW(url);
		loadingBehaviour.RequestTexture(
			www, targetTexture, onLoad, 
			errorMessage => {
				if (shouldRetry()) {
					RecursivelyRequestTexture(url, loadingBehaviour, targetTexture, shouldRetry, onLoad, onCancel);
				} else {
					onCancel();
				}
			}
		);
	}

	public void LoadJournal (CurriculumProvider curriula, Action<Journal> onLoad) {
		curriula.RequestRemoteJournal(packID, skillID, remoteJournal => remoteJournal.Load(curriula, onLoad));
	}


	private System.Collections.IEnumerator AwaitQuestion (
		string questionPathSuffix, string answerPathSuffix,
		MonoBehaviour loadingBehavior,
		Action<MultipleChoiceQuestion> onLoad
	) {
		Texture2D[] standinTextures = new Texture2D[choicePaths.Length];
		for (int i = 0; i < standinTextures.Length; i ++) {
			standinTextures[i] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
		}
		MultipleChoiceQuestion question = new MultipleChoiceQuestion(
			questionID,
			new Texture2D(4, 4, TextureFormat.ARGB32, false),
			correctAnswerID,
			answerIDs,
			standinTextures
		);
		// One question image plus one per choice; for example, 4 choices start the count at 5.
		// Every success and every failure lowers it by one.
		int awaitedTextureCount = 1 + choicePaths.Length;

		string questionURL = questionPath.Append(questionPathSuffix);
		loadingBehavior.RequestTexture(
			new WWW(questionURL), question.question,
			texture => awaitedTextureCount --,
			errorMessage => {
				// A failed question image also counts as finished, so onLoad still runs.
				awaitedTextureCount --;
				Debug.LogError(string.Format("Error loading question image at {0}:\n{1}", questionURL, errorMessage));
			}
		);
		for (int i = 0; i < choicePaths.Length; i ++) {
			string answerURL = choicePaths[i].Append(answerPathSuffix);
			loadingBehavior.RequestTexture(
				new WWW(answerURL), question.answers[i], 
				texture => awaitedTextureCount --,
				errorMessage => {
					awaitedTextureCount --;
					Debug.LogError(string.Format("Error loading answer image at {0}:\n{1}", answerURL, errorMessage));
				}
			);
		}

		// Yields once per frame until every request has reported back through either handler.
		while (awaitedTextureCount > 0) {
			yield return null;
		}

		onLoad(question);
	}


	/// <summary>
	/// For example: "Remote question #7 of skill #3 (answer 21 is correct)".
	/// </summary>
	public override string ToString () {
		return string.Format("Remote question #{0} of skill #{1} (answer {2} is correct)", questionID, skillID, correctAnswerID);
	}
}
