using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Receives a list of command line arguments at application startup and stores them to the state store for later use.
/// </summary>
public class CommandLineArguments : MonoBehaviour
{
    /// <summary>
    /// Called before all Start calls for scene objects. Invoked at application load time.
    /// </summary>
    void Awake()
    {
        StoreCommandLineConfiguration(System.Environment.GetCommandLineArgs());
    }

    /// <summary>
    /// When invoked in batch and dedicated server modes, starts a multiplayer match based on the current parameters.
    /// </summary>
    void Start()
    {
        // Both flags are required; batch mode alone does not start a server match.
        if (StateStore.Get("Batch Mode", false) && StateStore.Get("Dedicated Server", false))
        {
            Application.targetFrameRate = 60;
            QualitySettings.SetQualityLevel((int)QualityLevel.Fastest);

            // "-1" is treated as unset alongside null and empty.
            var unsetOrBlankValues = new[] { null, string.Empty, "-1" };

            // if a name was not explicitly provided, it will either be missing from the application state or contain a default / placeholder value
            string name;
            // TryGetValue fails when no value was stored at all, so nothing needs removing in that
            // case.
            if (StateStore.TryGetValue("Match Name", out name) && unsetOrBlankValues.Contains(name))
            {
                StateStore.Remove("Match Name");
            }

            // if a password was not explicitly provided, it will either be missing from the application state or contain a default / placeholder value
            string password;
            // A password flag given with no value takes the next flag as its value, so "-pidpath"
            // or "pidpath" here means no password was supplied.
            if (StateStore.TryGetValue("Match Password", out password) && unsetOrBlankValues.Concat(new[] { "pidpath", "-pidpath" }).Contains(password))
            {
                StateStore.Remove("Match Password");
            }

            // if a server process id path was not explicitly provided, it will either be missing from the application state or contain a default / placeholder value
            string serverProcessIdPath;
            if (StateStore.TryGetValue("Server Process Identifier Path", out serverProcessIdPath) && unsetOrBlankValues.Contains(serverProcessIdPath))
            {
                StateStore.Remove("Server Process Identifier Path");
            }

            // if a server map was not explicitly provided, it will either be missing from the application state or contain a default / placeholder value
            string map;
            if (StateStore.TryGetValue("Match Map", out map))
            {
                if (unsetOrBlankValues.Contains(map))
                {
                    // remove the default / placeholder value
                    StateStore.Remove("Match Map");
                }
                else
                {
                    // append the 'Server' designator to the name of the multiplayer map assigned to the application
                    // e.g., 'My Cool Gym' becomes 'My Cool Gym Server'
                    StateStore.Set("Match Map", string.Format("{0} Server", map));
                }
            }
            else
            {
                // sets a default server map value as fallback, in case nothing was provided from the command line
                StateStore.Set("Match Map", "Space Arena Server");
            }

            // This fallback matches the default set above, so the scene name is never empty here.
            SceneManager.LoadScene(StateStore.Get("Match Map", "Space Arena Server"));
        }
    }

    /// <summary>
    /// Reads the provided command line arguments and updates the application state with matching keys and values.
    /// </summary>
    /// <param name="commandLineArguments">Command line arguments to be processed and associated with the application state.</param>
    void StoreCommandLineConfiguration(string[] commandLineArguments)
    {
        var commandLine = new System.Collections.Generic.Dictionary<string, string>();
        var packId = 0;
        var topicId = 0;
        var skillIds = new int[] { };

        for (int index = 0; index < commandLineArguments.Length; index++)
        {
            var key = commandLineArguments[index];

            // Repeated keys are handled in order, so the last occurrence wins in both commandLine
            // and the state store.
            if (!key.StartsWith("-"))
            {
                // command line arguments are passed in key then value order, so if a key does not start with the configured prefix, skip it
                continue;
            }

            // The value is always the next argument, even for flags that take none; the loop does
            // not skip it. A value starting with "-" is therefore also handled as a key on the
            // next pass, and the last argument gets an empty value.
            var value = (index + 1) < commandLineArguments.Length
                ? commandLineArguments[index + 1]
                : string.Empty;

            // A failed parse such as int.Parse("abc") is caught below, so one bad argument never
            // stops the rest from being read.
            try
            {
                switch (key)
                {
                    // whether to load the Velocity client or the headless server
                    case "-batchmode":
                        // Presence-only flags are recorded with an empty value so they still count
                        // in the summary log.
                        commandLine[key] = string.Empty;
                        StateStore.Set("Batch Mode", true);
                        break;
                    // whether to load the Velocity client or the headless server
                    case "-dedserver":
                        commandLine[key] = string.Empty;
                        StateStore.Set("Dedicated Server", true);
                        break;
                    // whether matches will rematch automatically, and idle timeout behavior
                    case "-adminstartoverride":
                        commandLine[key] = value;
                        var adminstartoverride = int.Parse(value);
                        // Values 2 and 3 turn on automatic rematch, and only 3 sets idle tolerance
                        // 1. For example, 1 gives no rematch and tolerance 0, while 3 gives
                        // rematch and tolerance 1.
                        StateStore.Set("Rematch Automatically", adminstartoverride >= 2);
                        StateStore.Set("Idle Tolerance", adminstartoverride == 3 ? IdleTolerance.Low : IdleTolerance.Default);
                        break;
                    // whether to use the development or production web service, as passed by the administrator when launching the headless server
                    // can be either "dev" to use the development web service, "prod" to use the production web service, or a URL to a custom endpoint
                    case "-webservice":
                        commandLine[key] = value;
                        DeploymentEnvironment environment;
                        // Matching is exact and case-sensitive, so "Prod" falls through to the
                        // development default.
                        if (value == "prod")
                        {
                            environment = DeploymentEnvironment.Production;
                        }
                        else if (value == "dev")
                        {
                            environment = DeploymentEnvironment.Development;
                        }
                        else if (value.StartsWith("http"))
                        {
                            environment = DeploymentEnvironment.Development;
                            StateStore.Set("Custom Game Service URL", value);
                        }
                        else
                        {
                            // missing or malformed configuration should fall back to the development value
                            Debug.LogWarningFormat($@"Defaulting unrecognized environment configuration value ""{{0}}"" to development. (Expected values are ""dev"", ""prod"", or a custom game service URL.)", value);
                            environment = DeploymentEnvironment.Development;
                        }
                        StateStore.Set("Deployment Environment", environment);
                        break;
                    // port number on which the headless server process is running
                    case "-port":
                        commandLine[key] = value;
                        // int.Parse throws on an empty value when -port is the last argument, and
                        // the catch below reports that.
                        StateStore.Set("Match Port", int.Parse(value));
                        break;
                    // configured simulation duration, in laps
                    case "-minutespergame":
                        commandLine[key] = value;
                        StateStore.Set("Match Laps", int.Parse(value));
                        break;
                    // the maximum number of human avatars in a single match
                    case "-maxplayers":
                        commandLine[key] = value;
                        StateStore.Set("Match Maximum Players", int.Parse(value));
                        break;
                    // the maximum throughput of outbound network messages
                    case "-sendrate":
                        commandLine[key] = value;
                        StateStore.Set("Network Send Rate", int.Parse(value));
                        break;
                    // the number of seconds for which the match will remain in the joining phase before starting the simulation phase
                    case "-minplayerstostartplay":
                        commandLine[key] = value;
                        StateStore.Set("Players Joining Phase Seconds", int.Parse(value));
                        break;
                    // setting controlling whether matches are free-for-all or team-based
                    // can be either "free" to create a free-for-all match, or "team" to create a team-based match
                    case "-teammode":
                        commandLine[key] = value;
                        int teams;
                        // Matching is exact, so "Team" or an empty value becomes free-for-all.
                        switch (value)
                        {
                            case "free":
                                teams = (int)MatchTeams.FreeForAll;
                                break;
                            case "team":
                                teams = (int)MatchTeams.TeamBased;
                                break;
                            default:
                                Debug.LogWarningFormat($@"Defaulting unrecognized team mode configuration value ""{{0}}"" to free-for-all. (Expected values are ""free"" and ""team"".)", value);
                                teams = (int)MatchTeams.FreeForAll;
                                break;
                        }
                        StateStore.Set("Match Teams", teams);
                        break;
                    // a part of match curriculum
                    case "-worldid":
                        commandLine[key] = value;
                        // The world id is recorded for logging only and is not part of the stored
                        // curriculum.
                        break;
                    // a part of match curriculum
                    case "-packid":
                        commandLine[key] = value;
                        packId = int.Parse(value);
                        break;
                    // a part of match curriculum
                    case "-topicid":
                        commandLine[key] = value;
                        topicId = int.Parse(value);
                        break;
                    // a part of match curriculum
                    case "-skillids":
                        commandLine[key] = value;
                        // Splits on "," and ", " and drops empty entries, so "4, 5,,6" becomes [4,
                        // 5, 6]. Any non-integer entry throws, and skillIds keeps its earlier
                        // value.
                        skillIds = value.Split(System.StringSplitOptions.RemoveEmptyEntries, ",", ", ").Select(int.Parse).ToArray();
                        break;
                    // if specified, direct batch mode or dedicated server instances to re-direct log output to a text file stream
                    case "-logfile":
                        // This case exists so the argument is counted as recognized instead of
                        // being logged as unknown.
                        commandLine[key] = value;
                        // the logfile value is parsed by the Unity framework during batch mode execution and does not need further handling
                        break;
                    // setting controlling the match password assigned by matchmaking
                    case "-serverpassword":
                        commandLine[key] = value;
                        StateStore.Set("Match Password", value);
                        break;
                    // setting controlling the match name assigned by matchmaking
                    case "-gameroomname":
                        commandLine[key] = value;
                        StateStore.Set("Match Name", value);
                        break;
                    case "-map":
                        // the scene to be run by the client or server
                        commandLine[key] = value;
                        StateStore.Set("Match Map", value);
                        break;
                    // path of the file holding the dedicated server process identifier
                    case "-pidpath":
                        commandLine[key] = value;
                        StateStore.Set("Server Process Identifier Path", value);
                        break;
                    // unrecognized command line arguments are logged and ignored
                    default:
                        // Only the key is logged. Its value is still read as the next key on the
                        // following pass.
                        Debug.LogWarningFormat($@"Ignoring unrecognized command line argument ""{{0}}"".", key);
                        break;
                }
            }
            catch (System.Exception exception)
            {
                // Any assignment made before the throw stays in place. For example,
                // commandLine[key] is already set when int.Parse fails.
                Debug.LogWarningFormat("Failed to parse command line argument. It may be partially applied.\n[Key] {0}\n[Value] {1}\n[Exception] {2}", key, value, exception);
            }
        }

        // A curriculum is stored only when pack, topic and at least one skill are all given. Zero
        // or negative ids leave no curriculum.
        if (packId > 0 && topicId > 0 && skillIds.Length > 0)
        {
            // "-1" uses the same placeholder convention that Start treats as unset.
            StateStore.Set("Match Curriculum", new Curriculum(packId, "-1", "-1", topicId, skillIds));
        }

        // The count includes only recognized keys. For example, 1 gives "argument" and 2 gives
        // "arguments".
        Debug.Log(commandLine.ToEnumeratedString($"Configured Velocity on {Application.platform} with {commandLine.Count} recognized command line argument{(commandLine.Count == 1 ? string.Empty : "s")}", 1));
    }
}
