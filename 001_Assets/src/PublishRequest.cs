/*
 * Base publish payload: the item id, a personal flag and the set of product names it applies to.
 */
using System.Collections.Generic;

    public class PublishRequest
    {
        public long id;
        public bool personal;
        public HashSet<string> products;

        public PublishRequest(long id, bool personal, HashSet<string> products)
        {
            this.id = id;
            this.personal = personal;
            this.products = products;
        }
    }
