using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>Provides access to the rewards manifest and player rewards.</summary>
public class RewardsService : MonoBehaviour
{
  /// <summary>Singleton instance.</summary>
  public static RewardsService rewardsService;

  /// <summary>Reward categories and rewards by category.</summary>
  public Dictionary<RewardCategory, List<Reward>> Manifest { get; protected set; }

  /// <summary>Rewards by ID.</summary>
  private Dictionary<int, Reward> RewardsById { get; set; }

  /// <summary>Rewards by category.</summary>
  private Dictionary<RewardCategory, List<Reward>> RewardsByCategory { get; set; }

  /// <summary>Sprites by name.</summary>
  private Dictionary<string, Sprite> SpritesByName { get; set; }

  /// <summary>Missing reward sprite.</summary>
  [SerializeField]
  private Sprite missingRewardSprite = null;

  /// <summary>Reward service authorization header.</summary>
  private const string AuthorizationString = "YOUR_AUTHORIZATION_HEADER";

  /// <summary>Base URL of the rewards service.</summary>
  private const string RewardsBaseUrl = "https://rewards.example/rest/v1";

  /// <summary>Starts the rewards service.</summary>
  private void Awake()
  {
    // The first instance becomes the singleton and survives scene loads. Later copies are
    // destroyed.
    if (rewardsService == null)
    {
      DontDestroyOnLoad(gameObject);
      rewardsService = this;

      // Child objects are switched on only when the "Dedicated Server" flag is false.
      if (!StateStore.Get("Dedicated Server", false))
      {
        foreach (Transform child in gameObject.transform)
          child.gameObject.SetActive(true);
      }
    }
    else if (rewardsService != this)
    {
      Destroy(gameObject);
    }

    Manifest = new Dictionary<RewardCategory, List<Reward>>();
    RewardsById = new Dictionary<int, Reward>();
    RewardsByCategory = new Dictionary<RewardCategory, List<Reward>>();
    // Sprites from every SpriteEnumeration child are keyed by name. ToDictionary throws if two
    // sprites share a name.
    SpritesByName =
      GetComponentsInChildren<SpriteEnumeration>().SelectMany(spriteEnumeration => spriteEnumeration)
        .ToDictionary(sprite => sprite.name);

    // The bundled RewardsManifest asset is parsed at start, so lookups work before any network
    // update.
    UpdateManifest(
      XDocument.Parse(ResourceProvider.Load<TextAsset>("RewardsManifest").text));
  }

  /// <summary>Stops the rewards service.</summary>
  private void OnApplicationQuit()
  {
    // Clearing the static field lets a fresh instance register on the next start.
    rewardsService = null;
  }

  /// <summary>Gets the token balance from the response xml.</summary>
  /// <param name="xml">The response xml.</param>
  /// <returns>The parsed token balance.</returns>
  private static int ParseTokenBalance(XDocument xml)
  {
    // The balance is parsed as a float, with "." as its decimal point whatever the device's
    // culture, and then truncated, so "12.7" becomes 12. A missing tokenbalance element throws
    // NullReferenceException, which every caller here catches and passes to its errback.
    return (int)float.Parse(xml.Descendants("tokenbalance").FirstOrDefault().Value, System.Globalization.CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Gets the rewards by ID along with their quantities from the response xml. 
  /// </summary>
  /// <param name="xml">The response xml.</param>
  /// <param name="rewardFromId">Function to get a reward by its ID.</param>
  private static Dictionary<Reward, int> ParseRewards(XDocument xml, Func<int, Reward> rewardFromId)
  {
    var rewards = new Dictionary<Reward, int>();

    // Each reward is parsed on its own. A malformed reward, or one whose ID rewardFromId cannot
    // resolve, is logged and skipped without failing the rest.
    foreach (var domReward in xml.Descendants("reward"))
    {
      try
      {
        var id = int.Parse(domReward.Attribute("id").Value);
        var domQuantities = domReward.Descendants("quantity");
        // A reward with no quantity element is recorded with quantity 0.
        var quantity = domQuantities.Count() > 0 ? int.Parse(domQuantities.FirstOrDefault().Value) : 0;
        // If rewardFromId returns null for an unknown ID, using it as a dictionary key throws
        // ArgumentNullException, so that reward is skipped. A repeated ID overwrites the earlier
        // quantity.
        rewards[rewardFromId(id)] = quantity;
      }
      catch (Exception exception)
      {
        Debug.LogError(
          string.Format(
            "Parsing failed while reading a reward; skipping the reward: {0}\n{1}",
            domReward.ToString().Split('\n')[0], exception));
      }
    }

    return rewards;
  }

  /// <summary>Parses the rewards manifest from its response xml.</summary>
  /// <param name="xml">The response xml.</param>
  /// <returns>The parsed rewards manifest.</returns>
  private static Dictionary<int, Reward> ParseRewardsManifest(XDocument xml)
  {
    var rewardsById = new Dictionary<int, Reward>();

    var rewardColorsById = new Dictionary<string, RewardColor>();
    var domRewardColors = xml.Descendants("colors").FirstOrDefault();
    if (domRewardColors != null)
    {
      // Colours are read before any category, because rewards refer to them by ID.
      foreach (var domRewardColor in domRewardColors.Descendants("color"))
      {
        try
        {
          // Split() with no arguments splits on whitespace, so "255 128 0" gives three parts. Any
          // other count falls back to black.
          var svalues = domRewardColor.Descendants("rgbcode").FirstOrDefault().Value.Split();
          if (svalues.Length != 3)
            svalues = new string[] {"0", "0", "0"};
          // Each 0..255 channel is scaled to Unity's 0..1 range, for example 128/255 ≈ 0.502.
          var color = new Color(int.Parse(svalues[0])/255f, int.Parse(svalues[1])/255f, int.Parse(svalues[2])/255f);
          // Add throws on a duplicate colour ID, so the first colour with that ID is kept and the
          // later one is logged and skipped.
          rewardColorsById.Add(
            domRewardColor.Attribute("id").Value,
            new RewardColor(domRewardColor.Descendants("name").FirstOrDefault().Value, color));
        }
        catch (Exception exception)
        {
          Debug.LogError(
            string.Format("Parsing failed while reading a color; skipping that color.\n{0}", exception));
        }
      }
    }

    // Related rewards are recorded here as IDs and resolved only after every category is parsed. A
    // child may sit in a category that appears later in the XML.
    var hairRewardsToHairBacks = new Dictionary<HairReward, int>();
    var headRewardsToNecks = new Dictionary<HeadReward, int>();
    var eyeRewardsToEyebrowsAndIrises = new Dictionary<EyeReward, List<int>>();
    var appearanceRewardsToVariants = new Dictionary<AppearanceReward, List<int>>();
    var presetRewardsToRewards = new Dictionary<PresetReward, List<int>>();
    foreach (var domRewardCategory in xml.Descendants("rewardcategory"))
    {
      try
      {
        var categoryName = domRewardCategory.Descendants("name").FirstOrDefault().Value;
        // "Power-Up" contains a hyphen, so it cannot match an enum name and is mapped by hand. An
        // unknown name makes Enum.Parse throw, and the whole category is skipped.
        var category = categoryName == "Power-Up" ? RewardCategory.PowerUp : (RewardCategory)Enum.Parse(typeof(RewardCategory), categoryName);

        var domRewards = domRewardCategory.Descendants("reward").Select(element => element);
        foreach (var domReward in domRewards)
        {
          try
          {
            // Inactive rewards never enter the manifest. A missing active attribute throws and
            // skips the reward.
            if (domReward.Attribute("active").Value != "True")
              continue;

            var id = int.Parse(domReward.Attribute("id").Value);
            var name = domReward.Descendants("displayname").FirstOrDefault().Value;
            var description = domReward.Descendants("description").FirstOrDefault().Value;
            var isPurchasable = domReward.Attribute("purchasable").Value == "True";
            var price = int.Parse(domReward.Descendants("tokenvalue").FirstOrDefault().Value);
            // Keeps the part before the first ".png", so "hat.png" becomes "hat", the key used in
            // SpritesByName.
            var spriteName = domReward.Descendants("name").FirstOrDefault().Value.Trim().Split(new[] {".png"})[0];
            var domRewardColor = domReward.Descendants("color").FirstOrDefault();
            // A colour ID missing from rewardColorsById throws KeyNotFoundException, and the
            // reward is skipped.
            RewardColor rewardColor = domRewardColor != null ? rewardColorsById[domRewardColor.Attribute("id").Value] : null;
            var isVisible = domReward.Attribute("uivisible").Value == "True";
            var isRoot = domReward.Attribute("dependent").Value == "True";
            // This sequence is lazy. A bad child ID only throws when it is enumerated below, which
            // still happens inside this reward's try block.
            var childrenIds = domReward.Descendants("childreward").Select(childElement => int.Parse(childElement.Attribute("id").Value));

            Reward reward = null;
            switch (category)
            {
              // Avatar and Donation rewards leave reward null, so they are not stored.
              case RewardCategory.Avatar:
                break;
              case RewardCategory.Background:
                reward = new BackgroundReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Donation:
                break;
              case RewardCategory.Ear:
                reward = new EarReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Extras:
                var abovehairlayer = domReward.Attribute("abovehairlayer").Value == "True";
                reward = new ExtraReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible, abovehairlayer);
                break;
              case RewardCategory.Eye:
                var eyeReward = new EyeReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                // Only eyes whose dependent attribute is not "True" get an eyebrow and iris link.
                if (!isRoot)
                  eyeRewardsToEyebrowsAndIrises.Add(eyeReward, childrenIds.ToList());
                reward = eyeReward;
                break;
              case RewardCategory.Eyebrow:
                reward = new EyebrowReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Hair:
                var hairReward = new HairReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                // Hair without children is left without a HairBack link.
                if (!isRoot && childrenIds.Count() > 0)
                  hairRewardsToHairBacks.Add(hairReward, childrenIds.FirstOrDefault());
                reward = hairReward;
                break;
              case RewardCategory.HairBack:
                reward = new HairBackReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Head:
                var headReward = new HeadReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                // Head without children is left without a Neck link.
                if (!isRoot && childrenIds.Count() > 0)
                  headRewardsToNecks.Add(headReward, childrenIds.FirstOrDefault());
                reward = headReward;
                break;
              case RewardCategory.Iris:
                reward = new IrisReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Mouth:
                reward = new MouthReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Neck:
                reward = new NeckReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Nose:
                reward = new NoseReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.PowerUp:
                reward = new PowerUpReward(
                  id, name, description, isPurchasable, price, spriteName);
                break;
              case RewardCategory.Preset:
                var presetReward = new PresetReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                presetRewardsToRewards.Add(presetReward, childrenIds.ToList());
                reward = presetReward;
                break;
              case RewardCategory.Shirt:
                reward = new ShirtReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
              case RewardCategory.Spacesuit:
                reward = new SpacesuitReward(
                  id, name, description, isPurchasable, price, spriteName, rewardColor, isVisible);
                break;
            }

            if (reward != null)
            {
              // Add throws on a duplicate ID, so the later reward with that ID is logged and
              // skipped.
              rewardsById.Add(id, reward);

              // Rewards whose dependent attribute is "True" own a list of variants. The cast
              // requires the reward to be an AppearanceReward.
              if (isRoot)
                appearanceRewardsToVariants.Add((AppearanceReward)reward, childrenIds.ToList());
            }
          }
          catch (Exception exception)
          {
            Debug.LogError(
              string.Format(
                "Parsing failed while reading a reward; skipping the reward:{0}\n{1}",
                domReward.ToString().Split('\n')[0], exception));
          }
        }
      }
      catch (Exception exception)
      {
        Debug.LogError(
          string.Format(
            "Parsing failed while reading a category; skipping the category: {0}\n{1}",
            domRewardCategory.ToString().Split('\n')[0], exception));
      }
    }

    // Fill in references to related rewards. A child ID that was never stored, for example
    // because it was inactive or skipped, is left out: that link stays empty (null).
    foreach (var pair in hairRewardsToHairBacks)
    {
      pair.Key.HairBack = rewardsById.ContainsKey(pair.Value) ? rewardsById[pair.Value] as HairBackReward : null;
    }
    foreach (var pair in headRewardsToNecks)
    {
      pair.Key.Neck = rewardsById.ContainsKey(pair.Value) ? rewardsById[pair.Value] as NeckReward : null;
    }
    foreach (var pair in eyeRewardsToEyebrowsAndIrises)
    {
      // The query is lazy and runs once for each FirstOrDefault below.
      var rewards = pair.Value.Where(rewardsById.ContainsKey).Select(id => rewardsById[id]);
      // A null result means no child of that category was listed.
      pair.Key.Eyebrow = rewards.FirstOrDefault(child => child.Category == RewardCategory.Eyebrow) as EyebrowReward;
      pair.Key.Iris = rewards.FirstOrDefault(child => child.Category == RewardCategory.Iris) as IrisReward;
    }
    foreach (var pair in appearanceRewardsToVariants)
    {
      // A child that is not an AppearanceReward is added as null.
      pair.Key.Variants.AddRange(from id in pair.Value where rewardsById.ContainsKey(id) select rewardsById[id] as AppearanceReward);
      // Each variant points back to its root reward, so the UI can display the root for any
      // variant.
      foreach (AppearanceReward child in pair.Key.Variants)
        child.DisplayVariant = pair.Key;
    }
    foreach (var pair in presetRewardsToRewards)
    {
      try
      {
        var rewards = pair.Value.Select(id => rewardsById[id]);
        // First throws when a preset lists no child of a category, or a child that was not stored.
        // Every preset needs one of each of these nine categories, so such a preset is logged and
        // skipped.
        pair.Key.Background = (BackgroundReward)rewards.First(r => r.Category == RewardCategory.Background);
        pair.Key.Ear = (EarReward)rewards.First(r => r.Category == RewardCategory.Ear);
        pair.Key.Extra = (ExtraReward)rewards.First(r => r.Category == RewardCategory.Extras);
        pair.Key.Eye = (EyeReward)rewards.First(r => r.Category == RewardCategory.Eye);
        pair.Key.Hair = (HairReward)rewards.First(r => r.Category == RewardCategory.Hair);
        pair.Key.Head = (HeadReward)rewards.First(r => r.Category == RewardCategory.Head);
        pair.Key.Mouth = (MouthReward)rewards.First(r => r.Category == RewardCategory.Mouth);
        pair.Key.Nose = (NoseReward)rewards.First(r => r.Category == RewardCategory.Nose);
        pair.Key.Shirt = (ShirtReward)rewards.First(r => r.Category == RewardCategory.Shirt);
      }
      catch (Exception exception)
      {
        rewardsById.Remove(pair.Key.RewardId);
        Debug.LogError(
          string.Format(
            "Parsing failed while reading a preset; skipping the preset: {0}\n{1}",
            pair.Key.RewardId, exception));
      }
    }

    return rewardsById;
  }

  /// <summary>Requests the rewards manifest from the server.</summary>
  /// <param name="callback">The method to call when the manifest was successfully updated.</param>
  /// <param name="errback">The method to call when the update failed.</param>
  private void UpdateManifest(Action callback, Action<Exception> errback)
  {
    var url = string.Format("{0}/rewards/dynarep.xml", RewardsBaseUrl);
    var headers = new Dictionary<string, string>();
    headers.Add("Authorization", AuthorizationString);
    var www = new WWW(url, null, headers);
    // callback runs only after the new manifest has been parsed and installed. A request failure
    // goes only to errback.
    this.RequestXml(www, (xml) =>
    {
      UpdateManifest(xml);
      callback();
    }, errback);
  }

  /// <summary>Sets the rewards manifest based on the given XML.</summary>
  /// <param name="xml">XML containing the rewards manifest.</param>
  public void UpdateManifest(XDocument xml)
  {
    // The whole manifest is replaced, not merged, so rewards missing from the new XML disappear.
    this.RewardsById = ParseRewardsManifest(xml);
    // Builds one list per category from the ID map. Order within a list follows dictionary
    // enumeration.
    this.RewardsByCategory = this.RewardsById.GroupBy(uniqueReward => uniqueReward.Value.Category,
      uniqueReward => uniqueReward.Value).ToDictionary(groupedRewards => groupedRewards.Key, groupedRewards => groupedRewards.ToList());
    // Every category gets a list, possibly empty, so lookups by category never miss after an
    // update.
    foreach (RewardCategory category in Enum.GetValues(typeof(RewardCategory)))
    {
      if (!this.RewardsByCategory.ContainsKey(category))
        this.RewardsByCategory.Add(category, new List<Reward>());
    }
    // Manifest and RewardsByCategory are the same dictionary instance.
    this.Manifest = this.RewardsByCategory;
  }

  /// <summary>Gets all rewards with a given category.</summary>
  /// <param name="category">Category to get rewards for.</param>
  /// <returns>An enumerable of rewards with the given category.</returns>
  public IEnumerable<Reward> GetRewards(RewardCategory category)
  {
    List<Reward> rewards;
    // Returns a fresh empty list for a category with no entry rather than null.
    return this.RewardsByCategory.TryGetValue(category, out rewards) ? rewards : new List<Reward>(0);
  }

  /// <summary>Gets the reward with the given ID.</summary>
  /// <param name="id">The ID of the reward to get.</param>
  public Reward GetReward(int id)
  {
    Reward reward;
    // Returns null for an unknown ID instead of throwing.
    return this.RewardsById.TryGetValue(id, out reward) ? reward : null;
  }

  /// <summary>Gets the reward with the given ID.</summary>
  /// <typeparam name="T">The type of reward to get.</typeparam>
  /// <param name="id">The ID of the reward to get.</param>
  public T GetReward<T>(int id) where T : Reward
  {
    // Returns null when the ID is unknown or the reward is not of type T.
    return GetReward(id) as T;
  }

  /// <summary>Gets the sprite for the given reward.</summary>
  /// <param name="rewardId">ID of reward to get sprite for.</param>
  /// <returns>A sprite for the given reward.</returns>
  public Sprite GetRewardSprite(int rewardId)
  {
    return GetRewardSprite(GetReward(rewardId));
  }

  /// <summary>Gets the sprite with the given name.</summary>
  /// <param name="spriteName">Name of sprite to get.</param>
  /// <returns>A sprite with the given name.</returns>
  public Sprite GetRewardSprite(string spriteName)
  {
    Sprite sprite;
    // A name without a sprite gets missingRewardSprite, so callers always get that fallback rather
    // than a lookup failure.
    return this.SpritesByName.TryGetValue(spriteName, out sprite) ? sprite : this.missingRewardSprite;
  }

  /// <summary>Gets the sprite for the given reward.</summary>
  /// <param name="reward">Reward to get sprite for.</param>
  /// <returns>A sprite for the given reward.</returns>
  public Sprite GetRewardSprite(Reward reward)
  {
    // reward must not be null. GetReward returns null for an unknown ID, and that null would throw
    // here.
    return GetRewardSprite(reward.SpriteName);
  }

  /// <summary>Adds a number of new tokens to the player's balance.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="amount">The number of tokens to add.</param>
  /// <param name="callback">The method to call when the update was successful.</param>
  /// <param name="errback">The method to call when the update failed.</param>
  public void EarnTokens(string gameName, int amount, Action callback, Action<string> errback)
  {
    var url = string.Format("{0}/accounts/{1}/earntokens.xml", RewardsBaseUrl, gameName);
    var headers = new Dictionary<string, string>();
    headers.Add("Authorization", AuthorizationString);
    headers.Add("Content-Type", "text/xml");
    var body =
      System.Text.UTF8Encoding.UTF8.GetBytes(
        string.Format(
          "<?xml version=\"1.0\" encoding=\"UTF-8\"?><tokentx><desc>earn tokens </desc><txref>personally by parent </txref><tokenvalue>{0}</tokenvalue></tokentx>",
          amount));

    var www = new WWW(url, body, headers);
    this.RequestText(www,
      (response) =>
      {
        // The service signals success with the text "Ok", compared case-insensitively. Any other
        // body is passed to errback as the error text.
        if (string.Compare("Ok", response, true) == 0)
          callback();
        else
          errback(response);
      }, errback);
  }

  /// <summary>Removes a number of new tokens to the player's balance.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="amount">The number of tokens to remove.</param>
  /// <param name="callback">The method to call when the update was successful.</param>
  /// <param name="errback">The method to call when the update failed.</param>
  public void BurnTokens(string gameName, int amount, Action callback, Action<string> errback)
  {
    var url = string.Format("{0}/accounts/{1}/burntokens.xml", RewardsBaseUrl, gameName);
    var headers = new Dictionary<string, string>();
    headers.Add("Authorization", AuthorizationString);
    headers.Add("Content-Type", "text/xml");
    var body =
      System.Text.UTF8Encoding.UTF8.GetBytes(
        string.Format(
          "<?xml version=\"1.0\" encoding=\"UTF-8\"?><tokentx><desc>burn tokens </desc><txref>personally by parent </txref><tokenvalue>{0}</tokenvalue></tokentx>",
          amount));

    var www = new WWW(url, body, headers);
    this.RequestText(www,
      (response) =>
      {
        // Same success rule as EarnTokens: only "Ok", ignoring case, counts as success.
        if (string.Compare("Ok", response, true) == 0)
          callback();
        else
          errback(response);
      }, errback);
  }

  /// <summary>Overwrites the player's equipped rewards.</summary>
  /// <param name="gameName">The name of the game to save the rewards for.</param>
  /// <param name="equippedRewards">A list of all rewards to save.</param>
  /// <param name="callback">What to do when save succeeds.</param>
  /// <param name="errback">What to do when save fails.</param>
  public void SaveEquippedRewards(string gameName, IEnumerable<Reward> equippedRewards, Action<string> callback, Action<string> errback)
  {
    var url = string.Format("{0}/players/{1}/avatar.xml", RewardsBaseUrl, gameName);
    var body =
      System.Text.UTF8Encoding.UTF8.GetBytes(
        string.Format(
          "<?xml version=\"1.0\" encoding=\"UTF-8\"?><avatar><rewards>{0}</rewards></avatar>",
          equippedRewards.Select(r => string.Format("<reward id=\"{0}\" />", r.RewardId)).JoinWith(string.Empty)));
    var www = UnityWebRequest.Put(url, body);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    this.RequestText(www, callback, errback);
  }

  /// <summary>Purchases a number of rewards, burning tokens in the process.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="rewards">A collection of reward IDs and how many of each were purchased.</param>
  /// <param name="callback">The method to call when the purchase was successful.</param>
  /// <param name="errback">The method to call when the purchase failed.</param>
  public void PurchaseRewards(string gameName, IDictionary<Reward, int> rewards, Action<string> callback, Action<string> errback)
  {
    var url = string.Format("{0}/accounts/{1}/rewardtx/purchaserewards.xml", RewardsBaseUrl, gameName);
    var body =
      System.Text.UTF8Encoding.UTF8.GetBytes(
        string.Format(
          "<?xml version=\"1.0\" encoding=\"UTF-8\"?><rewardtx><desc>reward purchase</desc><txref>from Velocity</txref><type>Buy</type><txitems>{0}</txitems></rewardtx>",
          rewards.Select(r => string.Format("<txitem><reward id=\"{0}\" /><quantity>{1}</quantity><tokenvalue>{2}</tokenvalue></txitem>", r.Key.RewardId, r.Value, r.Key.TokenPrice)).JoinWith(string.Empty)));
    var headers = new Dictionary<string, string>();
    headers.Add("Authorization", AuthorizationString);
    headers.Add("Content-Type", "text/xml");
    var www = new WWW(url, body, headers);
    this.RequestText(www, callback, errback);
  }

  /// <summary>Consumes a number of rewards.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="rewards">A collection of reward IDs and how many of each were purchased.</param>
  /// <param name="callback">The method to call when the purchase was successful.</param>
  /// <param name="errback">The method to call when the purchase failed.</param>
  public void ConsumeRewards(string gameName, IDictionary<Reward, int> rewards, Action<string> callback, Action<string> errback)
  {
    var url = string.Format("{0}/accounts/{1}/rewardtx/consumerewards.xml", RewardsBaseUrl, gameName);
    var body =
      System.Text.UTF8Encoding.UTF8.GetBytes(
        string.Format(
          "<?xml version=\"1.0\" encoding=\"UTF-8\"?><rewardtxs><rewardtx><desc>reward purchase</desc><txref>from Velocity</txref><type>Use</type><txitems>{0}</txitems></rewardtx></rewardtxs>",
          rewards.Select(r => string.Format("<txitem><reward id=\"{0}\"/><quantity>{1}</quantity></txitem>", r.Key.RewardId, r.Value)).JoinWith(string.Empty)));
    var headers = new Dictionary<string, string>();
    headers.Add("Authorization", AuthorizationString);
    headers.Add("Content-Type", "text/xml");
    var www = new WWW(url, body, headers);
    this.RequestText(www, callback, errback);
  }

  /// <summary>Request the given entity response from the rewards service.</summary>
  /// <param name="gameName">The name of the game to get the entity for.</param>
  /// <param name="entity">The name of the entity response to get.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestEntity(string gameName, string entity, Action<string> callback, Action<string> errback)
  {
    var url = string.Format("{0}/players/{1}/{2}.xml", RewardsBaseUrl, gameName, entity);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");

    this.RequestText(www, callback, errback);
  }

  /// <summary>Requests the token balance from the server.</summary>
  /// <param name="gameName">The name of the game to get the tokens for.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestTokenBalance(string gameName, Action<int> callback, Action<Exception> errback)
  {
    var url = string.Format("{0}/players/{1}/tokens.xml", RewardsBaseUrl, gameName);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    // Parse failures are caught and sent to errback. An exception thrown by callback itself is
    // also routed there.
    this.RequestXml(www, (response) =>
    {
      try
      {
        callback(ParseTokenBalance(response));
      }
      catch (Exception exception)
      {
        errback(exception);
      }
    }, errback);
  }

  /// <summary>Requests the player's equipped rewards from the server.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestEquippedRewards(string gameName, Action<List<Reward>> callback, Action<Exception> errback)
  {
    var url = string.Format("{0}/players/{1}/avatar.xml", RewardsBaseUrl, gameName);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    this.RequestXml(www, (response) =>
    {
      try
      {
        // Only the rewards are passed on and quantities are dropped. Unknown IDs are skipped, so
        // the list may be shorter than the response.
        callback(ParseRewards(response, this.GetReward).Keys.ToList());
      }
      catch (Exception exception)
      {
        errback(exception);
      }
    }, errback);
  }

  /// <summary>Requests the player's owned rewards from the server.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestOwnedRewards(string gameName, Action<Dictionary<Reward,int>> callback, Action<Exception> errback)
  {
    var url = string.Format("{0}/players/{1}/rewards.xml", RewardsBaseUrl, gameName);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    this.RequestXml(www, (response) =>
    {
      try
      {
        // Keys are rewards from the current manifest. IDs not in it are left out.
        callback(ParseRewards(response, this.GetReward));
      }
      catch (Exception exception)
      {
        errback(exception);
      }
    }, errback);
  }

  /// <summary>Requests the player's locker of token balance and rewards from the server.</summary>
  /// <param name="gameName">The name of the game to get the rewards for.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestLocker(string gameName, Action<int, Dictionary<Reward,int>> callback, Action<Exception> errback)
  {
    var url = string.Format("{0}/players/{1}/locker.xml", RewardsBaseUrl, gameName);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    this.RequestXml(www, (response) =>
    {
      try
      {
        // The locker response holds both the balance and the rewards. If either fails to parse,
        // errback receives the exception and callback is not called.
        var tokenBalance = ParseTokenBalance(response);
        var locker = ParseRewards(response, this.GetReward);
        callback(tokenBalance, locker);
      }
      catch (Exception exception)
      {
        errback(exception);
      }
    }, errback);
  }

  /// <summary>Requests the rewards by catgories that can be purchased from the server.</summary>
  /// <param name="category">The catery to get all rewards from.</param>
  /// <param name="callback">What to do when the request succeeds.</param>
  /// <param name="errback">What to do when the request fails.</param>
  public void RequestRewardsByCategory(RewardCategory category, Action<Dictionary<RewardCategory, List<Reward>>> callback, Action<Exception> errback)
  {
    // The category is sent as its integer enum value, so the enum values must match the service's
    // category IDs.
    var url = string.Format("{0}/rewardcategories/{1}/rewards.xml", RewardsBaseUrl, (int)category);
    var www = UnityWebRequest.Get(url);
    www.SetRequestHeader("Authorization", AuthorizationString);
    www.SetRequestHeader("Content-Type", "text/xml");
    this.RequestXml(www, (response) =>
    {
      try
      {
        var rewardsByCategory = new Dictionary<RewardCategory, List<Reward>>();
        // Every category starts with an empty list, so callers can index any category safely.
        foreach (RewardCategory c in Enum.GetValues(typeof(RewardCategory)))
        {
          rewardsByCategory.Add(c, new List<Reward>());
        }
        foreach (var reward in ParseRewards(response, this.GetReward).Keys)
        {
          // Grouping uses the category from the local manifest, not the category requested, so
          // rewards may land in other lists.
          rewardsByCategory[reward.Category].Add(reward);
        }
        callback(rewardsByCategory);
      }
      catch (Exception exception)
      {
        errback(exception);
      }
    }, errback);
  }
}
