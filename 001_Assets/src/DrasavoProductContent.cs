/*
 * Display content of a product, with ContentEquals comparing every field.
 */
using System.Linq;

public class DrasavoProductContent
{
    public string name;
    public string[] tags;
    public string type;
    public string image;
    public string[] product;
    public string thumbnail;
    public string description;

    /// <summary>
    /// Strings compare with Equals, and the tag and product arrays compare element by element in
    /// order, so [a, b] and [b, a] differ.
    /// </summary>
    public bool ContentEquals(DrasavoProductContent data)
    {
        return name.Equals(data.name) &&
               tags.SequenceEqual(data.tags) &&
               type.Equals(data.type) &&
               image.Equals(data.image) &&
               product.SequenceEqual(data.product) &&
               thumbnail.Equals(data.thumbnail) &&
               description.Equals(data.description);
    }
}
