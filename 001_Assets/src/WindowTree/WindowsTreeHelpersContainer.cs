/*
 * Holds the Inspector-assigned window helpers that WindowsTree is built from. WindowHelpers
 * returns a new list on each read, and Root picks the first helper flagged as root, throwing if
 * none is flagged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WindowTree
{
    public class WindowsTreeHelpersContainer : MonoBehaviour
    {
        [SerializeField] private WindowsTreeHelper[] windowsTreeHelpers = new WindowsTreeHelper[0];
        public IReadOnlyList<IWindowsTreeHelper> WindowHelpers { get { return windowsTreeHelpers.Cast<IWindowsTreeHelper>().ToList(); } }
        public IWindowsTreeHelper Root { get { return windowsTreeHelpers.First(window => window.IsRoot); } }
    }
}
