/*
 * Holds the speech, image and sound pairs read from a JSON object and counts them. The constructor
 * builds each array from the JArray of the same name. "speeches" and "images" must be present,
 * while a missing "sounds" becomes an empty array.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

public class MediaPairs
{
    public readonly OriginalPair[] speeches;
    public readonly Pair[] images;
    public readonly Pair[] sounds;

    /// <summary>
    /// Adds up the distinct-element count of each array that is not null. Distinct relies on the
    /// pair types' own equality. For example, 3 distinct images, 2 speeches and no sounds give 5.
    /// </summary>
    public int GetAllMediaCount()
    {
        var result = 0;
        if (images != null)
        {
            result += images.Distinct().Count();
        }

        if (speeches != null)
        {
            result += speeches.Distinct().Count();
        }
        
        if (sounds != null)
        {
            result += sounds.Distinct().Count();
        }

        return result;
    }
    
    public MediaPairs(JObject jObject)
    {
        var jSpeeches = jObject.Value<JArray>("speeches");
        var jImages = jObject.Value<JArray>("images");
        var jSounds = jObject.Value<JArray>("sounds") != null ? jObject.Value<JArray>("sounds") : new JArray();
        speeches = new OriginalPair[jSpeeches.Count];
        images = new Pair[jImages.Count];
        sounds = new Pair[jSounds.Count];
        
        for (var i = 0; i < jSpeeches.Count; i++)
            speeches[i] = new OriginalPair(jSpeeches[i]);

        for (var i = 0; i < jImages.Count; i++)
            images[i] = new Pair(jImages[i]);
        
        for (var i = 0; i < jSounds.Count; i++)
            sounds[i] = new Pair(jSounds[i]);
    }
}
