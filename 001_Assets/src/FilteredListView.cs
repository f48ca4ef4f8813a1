using System.Collections.Generic;
using System.Linq;

// Class for proper working of lists with filtering
public class FilteredListView<T> : ListView
{
    /// <summary>
    /// Holds the unfiltered items; _dataElements holds the visible subset.
    /// </summary>
    protected List<T> _allElements; // allElements
    protected System.Predicate<T> _predicate; // predicate using for element filtering

    public virtual System.Predicate<T> Predicate
    {
        get
        {
            return _predicate;
        }
        set {
            _predicate = value;
            Filter();
            // Changing the filter refilters and rebuilds the list from index 0.
            SetUp(0);
        }
    }

    public override List<object> DataElements
    {
        set {
            // Items that are not of type T become default(T) and are passed to the predicate like
            // any other item.
            _allElements = value.Select((obj) =>
            {
                if (obj is T t)
                    return t;
                else
                    return default(T);
            }).ToList();
            Filter();
            SetUp(0); }
        get => _dataElements;
    }

    protected virtual void Filter() // Filter method where elements filter their form _allElements according to the rule Predicate
    {
        // Before DataElements has been set there is nothing to filter, so _dataElements stays as
        // it was.
        if (_allElements == null)
            return;
        _dataElements = _predicate == null ? _allElements.Cast<object>().ToList() : _allElements.Where(element => _predicate(element)).Cast<object>().ToList();
    }
}
