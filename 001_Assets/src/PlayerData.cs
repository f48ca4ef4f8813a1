/*
 * Player nickname and avatar, created directly, from a JSON object, or as defaults with an empty
 * nickname and ScientistGirl.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PlayerData
{
    public string nickname;
    public Avatar avatar;

    public PlayerData(string nickname, Avatar avatar)
    {
        this.nickname = nickname;
        this.avatar = avatar;
    }

    [JsonConstructor]
    public PlayerData(JObject jObj)
    {
        nickname = jObj.Value<string>("nickname");
        // The avatar is stored in JSON as the enum's integer value and cast back here.
        avatar = (Avatar) jObj.Value<int>("avatar");
    }

    public static PlayerData GetDefaultPlayerData()
    {
        return new PlayerData("", Avatar.ScientistGirl);
    }
}
