/*
 * A list of vitrines that can compare itself with a previous list and report which picture URLs to
 * create, update or delete. GetUpdateList looks up each current vitrine in the previous list
 * through IndexOf and marks the matched indexes. Unmatched previous entries go to delete. Finally,
 * delete keeps only URLs that no current vitrine still uses.
 */
using UnityEngine;

using System.Linq;
using System;
using System.Collections.Generic;

[Serializable]
public class VitrineContainer : MongoDbData
{
    [SerializeField] internal List<Vitrine> vitrines;

    public static VitrineContainer Empty()
    {
        return new VitrineContainer
        {
            vitrines = new List<Vitrine>(),
        };
    }

    private int IsNew(Vitrine vitrine)
    {
        // Returns the index in this list, or -1 if absent, matching through Vitrine's Equals.
        return vitrines.IndexOf(vitrine);
    }

    private bool IsChanged(Vitrine vitrine, int index)
    { 
        // Also counts as changed when the picture file is missing on disk, even if the URL is the
        // same.
        return vitrines[index].pictureUrl != vitrine.pictureUrl
            || !PictureRepository.Instance.VitrinePictureExistOnHdd(vitrine.pictureUrl);
    }

    public bool IsEmpty()
    {
        return vitrines.Count == 0;
    }

    public SpamController.UpdateList GetUpdateList(VitrineContainer previous)
    {
        HashSet<int> visitedIndexes = new HashSet<int>();

        SpamController.UpdateList updateList = new SpamController.UpdateList()
        {
            create = new HashSet<string>(),
            update = new HashSet<string>(),
            delete = new HashSet<string>()
        };

        foreach (Vitrine vitrine in vitrines)
        {
            int index = previous.IsNew(vitrine);
            if (index < 0)
            {
                updateList.create.Add(vitrine.pictureUrl);
            }
            else
            {
                visitedIndexes.Add(index);
                if (previous.IsChanged(vitrine, index))
                {
                    updateList.update.Add(vitrine.pictureUrl);
                    updateList.delete.Add(previous.vitrines[index].pictureUrl);
                }
            }
        }

        for (int i = 0; i < previous.vitrines.Count; i++)
        {
            if (!visitedIndexes.Contains(i))
            {
                updateList.delete.Add(previous.vitrines[i].pictureUrl);
            }
        }

        // Filters delete against current URLs: if a vitrine keeps url1 but its file is missing,
        // url1 goes to both update and delete, then leaves delete here, so only the update
        // remains.
        updateList.delete = new HashSet<string>(updateList.delete.Where(url => !ContainsPicture(url)).ToList());

        return updateList;
    }

    private bool ContainsPicture(string url)
    {
        return vitrines.Any(vitrine => vitrine.pictureUrl == url);
    }

    public Vitrine GetById(string id)
    {
        return vitrines.FirstOrDefault(vitrine => vitrine._id == id);
    }
}
