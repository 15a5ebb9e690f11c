/*
 * Holds a journal's IDs, names and page URLs, and builds a Journal from them. Load starts a
 * coroutine that creates one 4x4 texture per page and puts them in a Journal. It then requests
 * each page URL with ".png" appended into those textures. A counter drops on each success or
 * error, and onLoad gets the Journal once all requests have finished, including failed ones.
 */
using System;
using System.Collections;
using UnityEngine;

public class RemoteJournal
{
    public int ID { get; protected set; }
    public string TopicName { get; protected set; }
    public string SkillName { get; protected set; }
    public int SkillID { get; protected set; }
    public string[] PageURLs { get; protected set; }

    public RemoteJournal(int id,
                         string topic,
                         string skill,
                         int skillID,
                         string[] pageURLs)
    {
        ID = id;
        TopicName = topic;
        SkillName = skill;
        SkillID = skillID;
        PageURLs = pageURLs;
    }

    public void Load(MonoBehaviour loadingBehavior, Action<Journal> onLoad)
    {
        loadingBehavior.StartCoroutine(AwaitJournal(".png", loadingBehavior, onLoad));
    }

    private IEnumerator AwaitJournal(string pathSuffix, MonoBehaviour loadingBehavior, Action<Journal> onLoad)
    {
        var standinTextures = new Texture2D[PageURLs.Length];
		for (int i = 0; i < standinTextures.Length; i++)
		{
            standinTextures[i] = new Texture2D(4,
                                               4,
                                               TextureFormat.ARGB32,
                                               false);
		}
        var journal = new Journal(ID, TopicName, SkillName, SkillID, standinTextures);
        // Pages that fail still count down, so onLoad always fires, with unloaded pages left as
        // the 4x4 textures.
        int awaitedTextureCount = PageURLs.Length;

        for (int i = 0; i < PageURLs.Length; i++)
		{
            var pageURL = PageURLs[i].Append(pathSuffix);
            loadingBehavior.RequestTexture(new WWW(pageURL),
                                           journal.Pages[i],
                                           texture => awaitedTextureCount--,
                                           error =>
                                           {
                                               awaitedTextureCount--;
                                               UnityEngine.Debug.LogError($"Error loading journal page image at {pageURL}:\n{error}");
                                           });
        }

        // With no page URLs the count starts at 0, so onLoad runs without yielding, inside the
        // StartCoroutine call.
        while (awaitedTextureCount > 0)
		{
            yield return null;
		}

        onLoad(journal);
    }
}
