using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Represents a logged in player and holds some of the state associated with that player.
/// Should be attached to an initial scene only.
/// Private fields use PlayerPrefs to persist state that survives between sessions and also independent player profiles on a single machine.
/// Properties with the same name as private fields, but capitalized, offer a mediated accesss interface to those fields.
/// ONLY this class's properties should access player prefs; direct usage of player prefs outside of this class' code DO NOT belong in this script!
/// </summary>
public class PlayerProfile : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Cached copy of the id that suffixes every per-profile key. With id 42 the grade lives under
    /// "VL_Grade 42". The other properties read this field, not PlayerPrefs.
    /// </summary>
    private int authenticatedProfileId;
    private bool rememberMeOnThisDevice;
    private int grade;
    /// <summary>
    /// This field is never loaded from or saved to PlayerPrefs here, so it starts at 0 each session
    /// until something assigns it.
    /// </summary>
    public int RewardsAccessLevel = 0;
    private bool isGuestAccount;

    #endregion

    #region Events

    // Invoked when Token Balance setter is executed.
    // Handlers will be given the new value for Token Balance by the setter.
    public event TokenBalanceChangedEventHandler TokenBalanceChanged;
    public delegate void TokenBalanceChangedEventHandler(PlayerProfile profile, int balance);

    // Invoked when Owned Reward Ids setter is executed.
    // Handlers will be given the new mapping of owned reward id: instance count by the setter.
    // This event could be redundantly invoked if the reward id collection passed to the setter is equal to the current contents of the backing field.
    public event OwnedRewardsChangedEventHandler OwnedRewardsChanged;
    /// <summary>
    /// Handlers receive the dictionary held in StateStore, not a snapshot. The next setter call
    /// clears and refills that same object.
    /// </summary>
    public delegate void OwnedRewardsChangedEventHandler(PlayerProfile profile, IEnumerable<KeyValuePair<int, int>> ownedCountByRewardId);

    // Invoked when the Equipped Reward Ids setter is executed.
    // Handlers will be given the new set of id's for equipped rewards by the setter.
    // This event could be redundantly invoked if the collection passed to the setter equals the current contents of the backing field. 
    public event EquippedRewardsChangedEventHandler EquippedRewardsChanged;
    public delegate void EquippedRewardsChangedEventHandler(PlayerProfile profile, IEnumerable<int> equippedRewardIds);
    #endregion

    #region Event Handlers

    private void Awake()
    {
        // Loaded here so per-profile keys read before anything touches AuthenticatedProfileId
        // still use the stored id. With no stored id they use 0, as in "VL_Grade 0".
        authenticatedProfileId = PlayerPrefs.GetInt("VL_AuthenticatedProfileId", 0);
    }

    /// <summary>
    /// Cleans out all local session data. Should be called on exit.
    /// Deletes all player profile data from the device unless RememberMe was explicitly checked.
    /// </summary>
    /// <remarks>
    /// Rewards are not deleted from player prefs because they are kept in the state store, which is cleared here.
    /// </remarks>
    private void OnApplicationQuit()
    {
        // Any failure is logged instead of thrown, so quitting is never interrupted by a bad key
        // or store.
        try
        {
            // This reads the stored flag through the property, not the cached field, so the last
            // saved choice decides.
            if (!RememberMeOnThisDevice)
            {
                Debug.Log("Deleting player profile");
                // Only keys suffixed with the current id are removed. Profiles saved under other
                // ids stay on the device.
                PlayerPrefs.DeleteKey("VL_ProfileId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_ProfileTypeId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_UserName " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_FirstName " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_LastName " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_EmailAddress " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_GameName " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_AccountLocked " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_Gender " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_Grade " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_CurriculumPackRights " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_RewardsAccessLevel " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SubjectId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_LevelId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_TopicId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_PackId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SkillIds " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SelectedPreset " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SelectedSuit " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_PowerUpSlotLeft " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_PowerUpSlotRight " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_ControlScheme " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_InvertedMouseLook " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_MusicVolume " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_UseThirdPersonCamera " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SubjectId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_LevelId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_TopicId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_PackId " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_SkillIds " + authenticatedProfileId);
                PlayerPrefs.DeleteKey("VL_EnableDirectConnect " + authenticatedProfileId);
                // These device-wide keys have no id suffix. VL_RememberMeOnThisDevice,
                // VL_IsGuestAccount and VL_MostRecentMusicVolume are not in this list, so they
                // outlive the quit.
                PlayerPrefs.DeleteKey("VL_LastAuthenticatedUserName");
                PlayerPrefs.DeleteKey("VL_LastAuthenticatedPassword");
                PlayerPrefs.DeleteKey("VL_AuthenticatedProfileId");
            }
            else
            {
                // Flushes pending PlayerPrefs writes to disk so the remembered profile and
                // credentials are there next launch.
                PlayerPrefs.Save();
            }

            // Runs on both branches. Token balance and reward collections live only in StateStore,
            // so they never survive a quit even when the player is remembered.
            StateStore.Clear();
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns the profile's associated profile Id, from which profile data was derrived
    /// </summary>
    /// <remarks>
    /// NOTE, This should ALWAYS be the first parameter saved, and the KEY (above) should always be named "VL_AuthenticatedProfileId".
    /// The reason for this is that this is saved NON-ENCRYPTED and is read when filling in the login screen data
    /// </remarks>
    public int AuthenticatedProfileId
    {
        get
        {
            // Re-reads PlayerPrefs on every call and refreshes the cached field. The field is what
            // all suffixed keys below are built from.
            authenticatedProfileId =  PlayerPrefs.GetInt("VL_AuthenticatedProfileId", 0);
            return authenticatedProfileId;
        }
        set
        {
            authenticatedProfileId = value;
            // Setting this retargets every per-profile property at its next access. No values are
            // copied from the old id's keys.
            PlayerPrefs.SetInt("VL_AuthenticatedProfileId", authenticatedProfileId);
        }
    }

    /// <summary>
    /// Gets the UserName of the currently logged in user.
    /// </summary>
    /// <remarks>
    /// This is an AuthenticatedProfileId-independent variable that maintains it's own listing in playerprefs.
    /// </remarks>
    public string LastAuthenticatedUserName
    {
        get
        {
            // One username per device, with no profile suffix. Switching AuthenticatedProfileId
            // does not change it.
            return PlayerPrefsX.GetEncryptedString("VL_LastAuthenticatedUserName", string.Empty);
        }
        set
        {
            PlayerPrefsX.SetEncryptedString("VL_LastAuthenticatedUserName", value);
        }
    }

    /// <summary>
    /// Gets the Password of the currently logged in user.
    /// </summary>
    /// <remarks>
    /// This variable is stored encrypted on the device so it can prefil the login screen on next epuzzle session if RemeberMe was clicked.
    /// </remarks>
    public string LastAuthenticatedPassword
    {
        get
        {
            return PlayerPrefsX.GetEncryptedString("VL_LastAuthenticatedPassword", string.Empty);
        }
        set
        {
            PlayerPrefsX.SetEncryptedString("VL_LastAuthenticatedPassword", value);
        }
    }

    /// <summary>
    /// Gets the RememberMe Toggle setting on login for the last device user
    /// </summary>
    /// <remarks>
    /// This variable is stored NON-ENCRYPTED on the device so it can prefil the login screen on next epuzzle session if RemeberMe was clicked.
    /// </remarks>
    public bool RememberMeOnThisDevice
    {
        get
        {
            // The key has no profile suffix and quit never deletes it, so the choice carries over
            // to whoever signs in next on this device.
            rememberMeOnThisDevice = PlayerPrefsX.GetBool("VL_RememberMeOnThisDevice", false);
            return rememberMeOnThisDevice;
        }
        set
        {
            rememberMeOnThisDevice = value;
            PlayerPrefsX.SetBool("VL_RememberMeOnThisDevice", rememberMeOnThisDevice);
        }
    }

    /// <summary>
    /// Gets or sets the id of the player.
    /// </summary>
    public int ProfileId
    {
        get
        {
            // Missing keys read as 0, the same as an id that was never set.
            return PlayerPrefs.GetInt("VL_ProfileId " + authenticatedProfileId, 0);
        }
        set
        {
            PlayerPrefs.SetInt("VL_ProfileId " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets the Profile Type Id of the currently authenticated profile.
    /// This determines whether you are logging in as a Student, as a Teacher, as an Administrator, as a Publishing Agent, or as a Parent.
    /// </summary>
    public int ProfileTypeId
    {
        get
        {
            return PlayerPrefs.GetInt("VL_ProfileTypeId " + authenticatedProfileId, 0);
        }
        set
        {
            PlayerPrefs.SetInt("VL_ProfileTypeId " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets the first name of the user.
    /// </summary>
    public string FirstName
    {
        get
        {
            return PlayerPrefs.GetString("VL_FirstName " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_FirstName " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets the last name of the user.
    /// </summary>
    public string LastName
    {
        get
        {
            return PlayerPrefs.GetString("VL_LastName " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_LastName " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets the email address of the user.
    /// </summary>
    public string EmailAddress
    {
        get
        {
            return PlayerPrefs.GetString("VL_EmailAddress " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_EmailAddress " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets or sets the Game Name to use, during the game, for the player.
    /// </summary>
    public string GameName
    {
        get
        {
            return PlayerPrefs.GetString("VL_GameName " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_GameName " + authenticatedProfileId, value);
        }
    }
	
	/// <summary>
    /// If true, when a user clicks on Play Online, the game will open up the additional option for Connecting Directly, in case the standard matchmaking process doesn't work.
    /// </summary>
    public bool EnableDirectConnect
    {
        get
        {
            return PlayerPrefsX.GetBool("VL_EnableDirectConnect " + authenticatedProfileId, false);
        }
        set
        {
            PlayerPrefsX.SetBool("VL_EnableDirectConnect " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets or sets the gender for the player.
    /// </summary>
    public string Gender
    {
        get
        {
            return PlayerPrefs.GetString("VL_Gender " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_Gender " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets or sets the grade for the player.
    /// </summary>
    public int Grade
    {
        get
        {
            grade = PlayerPrefs.GetInt("VL_Grade " + authenticatedProfileId, 0);
            return grade;
        }
        set
        {
            grade = value;
            PlayerPrefs.SetInt("VL_Grade " + authenticatedProfileId, grade);
        }
    }

    /// <summary>
    /// Gets or sets the set of id's for the rewards the player is making use of.
    /// Changed is invoked in the setter.
    /// </summary>
    public IEnumerable<int> EquippedRewardIds
    {
        get
        {
            return StateStore.Get<List<int>>("Equipped Rewards", new List<int>());
        }
        set
        {
            // value is copied once before the backing list is cleared, so a lazy sequence over the
            // current ids (or the current list itself) still yields them. A null value throws.
            List<int> equippedRewardIds;
            List<int> newEquippedRewardIds = value.ToList();

            // Get the backing field, or create a new one if it has not been made yet.
            equippedRewardIds = StateStore.Get<List<int>>("Equipped Rewards", new List<int>(newEquippedRewardIds.Count));

            // Replace the entire backing field with the passed in collection of equipped reward ids, via copying the ids into the existing list object.
            equippedRewardIds.Clear();
            equippedRewardIds.AddRange(newEquippedRewardIds);

            // Raise the event, but only if any handlers exist.
            // Pass our reference to the above copy to any event handlers, so they can get current the values.
            StateStore.Set<List<int>>("Equipped Rewards", equippedRewardIds);
            // Handlers get the stored list itself. A handler that keeps it must copy it, because
            // the next set clears and refills this same list.
            if (this.EquippedRewardsChanged != null)
                this.EquippedRewardsChanged(this, equippedRewardIds);
        }
    }

    /// <summary>
    /// Gets or sets the mapping of owned reward id -> the number of reward instances the player has fo each.
    /// Changed is invoked from the setter.
    /// </summary>
    public IEnumerable<KeyValuePair<int, int>> OwnedRewardIds
    {
        get
        {
            return StateStore.Get<Dictionary<int, int>>("Owned Rewards", new Dictionary<int, int>());
        }
        set
        {
            Dictionary<int, int> ownedRewardsCount;
            // value is copied once before the backing dictionary is cleared, so a lazy sequence over
            // the current counts (or the current dictionary itself) still yields them.
            List<KeyValuePair<int, int>> newOwnedRewardsCount = value.ToList();

            // Gets the OwnedRewards backing field as a Dictionary<int, int>, or creates a new instance of the type if it has not been made yet.
            ownedRewardsCount = StateStore.Get<Dictionary<int, int>>("Owned Rewards", new Dictionary<int, int>(newOwnedRewardsCount.Count));

            // Replace the backing field's contents, with the passed in collection, by copying the key-value pairs into the already in use, already assigned dictionary object.
            ownedRewardsCount.Clear();
            // Pairs are written by indexer, so a repeated key keeps its last count. For example,
            // (5,1) then (5,3) leaves 5 mapped to 3.
            foreach (KeyValuePair<int, int> countByRewardId in newOwnedRewardsCount)
                ownedRewardsCount[countByRewardId.Key] = countByRewardId.Value;

            // Save out to backing field again, then raise the event.
            // Pass a reference to the above copy to any event handlers, so they can get current the values.
            StateStore.Set<Dictionary<int, int>>("Owned Rewards", ownedRewardsCount);
            if (OwnedRewardsChanged != null)
                OwnedRewardsChanged(this, ownedRewardsCount);
        }
    }

    /// <summary>
    /// Gets or sets the players Token Balance
    /// </summary>
    public int TokenBalance
    {
        get
        {
            return StateStore.Get<int>("Token Balance", 0);
        }
        set
        {
            // Kept only in StateStore, never in PlayerPrefs, so the balance is gone after the
            // quit-time clear. The event fires even if the value is unchanged.
            StateStore.Set<int>("Token Balance", value);

            // Raise the event, but only if any handlers exist.
            // Pass the new balance to the handlers, so they can get current the values.
            if (TokenBalanceChanged != null)
                TokenBalanceChanged(this, value);
        }
    }

    // Avatar stuff
    public string Portrait
    {
        get
        {
            // An unset portrait reads as "Preset01", never as an empty string.
            return PlayerPrefs.GetString("VL_SelectedPreset " + authenticatedProfileId, "Preset01");
        }
        set
        {
            PlayerPrefs.SetString("VL_SelectedPreset " + authenticatedProfileId, value);
        }
    }

    public string Suit
    {
        get
        {
            // An unset suit reads as "Spacesuit_Male_Classic".
            return PlayerPrefs.GetString("VL_SelectedSuit " + authenticatedProfileId, "Spacesuit_Male_Classic");
        }
        set
        {
            PlayerPrefs.SetString("VL_SelectedSuit " + authenticatedProfileId, value);
        }
    }

    public string PowerUpSlotLeft
    {
        get
        {
            return PlayerPrefs.GetString("VL_PowerUpSlotLeft " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_PowerUpSlotLeft " + authenticatedProfileId, value);
        }
    }

    public string PowerUpSlotRight
    {
        get
        {
            return PlayerPrefs.GetString("VL_PowerUpSlotRight " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_PowerUpSlotRight " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets or sets the players music volume
    /// </summary>
    public float MusicVolume
    {
        get
        {
            return PlayerPrefs.GetFloat("VL_MusicVolume " + authenticatedProfileId, 0.5f);
        }
        set
        {
            PlayerPrefs.SetFloat("VL_MusicVolume " + authenticatedProfileId, value);
            // This is also written to a device-wide key with no profile suffix that quit does not
            // delete. The last volume set is therefore available before any profile id is known.
            PlayerPrefs.SetFloat("VL_MostRecentMusicVolume", value);
        }
    }
	
	/// <summary>
    /// Gets or sets if player prefers using the thirdpersoncamera
    /// </summary>
    public bool UseThirdPersonCamera
    {
        get
        {
            return PlayerPrefsX.GetBool("VL_UseThirdPersonCamera " + authenticatedProfileId, false);
        }
        set
        {
            PlayerPrefsX.SetBool("VL_UseThirdPersonCamera " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// Gets or sets player keyboard mapping to mouse and keyboard or keyboard only
    /// </summary>
    public string ControlScheme
    {
        get
        {
            string defaultScheme = "MouseAndKeyboard";

            // An unset scheme reads as "MouseAndKeyboard".
            return PlayerPrefs.GetString("VL_ControlScheme " + authenticatedProfileId, defaultScheme);
        }
        set
        {
            PlayerPrefs.SetString("VL_ControlScheme " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// Gets or sets whether the player's mouse look is inverted
    /// </summary>
    public int InvertedMouseLook
    {
        get
        {
            // Stored as an int; an unset value reads as 0.
            return PlayerPrefs.GetInt("VL_InvertedMouseLook " + authenticatedProfileId, 0);
        }
        set
        {
            PlayerPrefs.SetInt("VL_InvertedMouseLook " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// The subject id to use for teacher mode minerals.
    /// </summary>
    public string SubjectId
    {
        get
        {
            return PlayerPrefs.GetString("VL_SubjectId " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_SubjectId " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// The level id to use for teacher mode minerals.
    /// </summary>
    public string LevelId
    {
        get
        {
            return PlayerPrefs.GetString("VL_LevelId " + authenticatedProfileId, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("VL_LevelId " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// The topic id to use for teacher mode minerals.
    /// </summary>
    public int TopicId
    {
        get
        {
            return PlayerPrefs.GetInt("VL_TopicId " + authenticatedProfileId, 0);
        }
        set
        {
            PlayerPrefs.SetInt("VL_TopicId " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// The pack id to use for teacher mode minerals.
    /// </summary>
    public int PackId
    {
        get
        {
            return PlayerPrefs.GetInt("VL_PackId " + authenticatedProfileId, 0);
        }
        set
        {
            PlayerPrefs.SetInt("VL_PackId " + authenticatedProfileId, value);
        }
    }

	/// <summary>
    /// The skill ids to use for teacher mode minerals.
    /// </summary>
    public int[] SkillIds
    {
        get
        {
            return PlayerPrefsX.GetIntArray("VL_SkillIds " + authenticatedProfileId);
        }
        set
        {
            PlayerPrefsX.SetIntArray("VL_SkillIds " + authenticatedProfileId, value);
        }
    }

    /// <summary>
    /// Gets or sets whether the player is using a guest account.
    /// </summary>
    public bool IsGuestAccount
    {
        get
        {
            // A device-wide key, not suffixed by profile and not deleted on quit.
            isGuestAccount = PlayerPrefsX.GetBool("VL_IsGuestAccount", false);
            return isGuestAccount;
        }
        set
        {
            isGuestAccount = value;
            PlayerPrefsX.SetBool("VL_IsGuestAccount", isGuestAccount);
        }
    }

    #endregion Properties
}
