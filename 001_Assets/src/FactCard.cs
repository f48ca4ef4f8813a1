/*
 * A fact that also carries a quantity and a card state. It is built either as a copy of another
 * card or from a fact. Cards sort with nonzero-quantity cards first, then by order within each
 * group.
 */
using System;
using System.Collections.Generic;

public class FactCard : Fact, IComparable<FactCard>
{
    internal int quantity;
    internal CardsState state;

    public FactCard(FactCard factCard)
    {
        quantity = factCard.quantity;
        state = factCard.state;
        _id = factCard._id;
        speech = factCard.speech;
        image = factCard.image;
        label = factCard.label;
        // The resource and tag lists are copied into new lists, so later changes to this card's
        // lists leave the source untouched.
        resources = new List<string>(factCard.resources);
        tags = new List<string>(factCard.tags);
        type = factCard.type;
        order = factCard.order;
        dlc = factCard.dlc;
        sound = factCard.sound;
        repetitions = factCard.repetitions;
        // A null slides list becomes an empty one, so a card never holds null slides.
        slides = factCard.slides == null ? new List<FactSlide>() : new List<FactSlide>(factCard.slides);
        require = factCard.require;
    }

    public FactCard(Fact fact, int quantity, CardsState state)
    {
        this.quantity = quantity;
        this.state = state;
        _id = fact._id;
        speech = fact.speech;
        image = fact.image;
        label = fact.label;
        resources = new List<string>(fact.resources);
        tags = new List<string>(fact.tags);
        type = fact.type;
        order = fact.order;
        // Only this constructor turns a null dlc into an empty string; the copy constructor keeps
        // the value as it is.
        dlc = string.IsNullOrEmpty(fact.dlc) ? string.Empty : fact.dlc;
        sound = fact.sound;
        repetitions = fact.repetitions;
        slides = fact.slides == null ? new List<FactSlide>() : new List<FactSlide>(fact.slides);
        require = fact.require;
    }

    public void UpdateState(CardsState state)
    {
        this.state = state;
    }

    /// <summary>
    /// For example, quantities 2 and 0 give -1, so the stocked card comes first. Two stocked cards
    /// with orders 5 and 3 give 2, so order 3 sorts first. A null other sorts after this card.
    /// </summary>
    public int CompareTo(FactCard other)
    {
        if (other == null)
        {
            return -1;
        }

        if (this.quantity != 0)
        {
            if (other.quantity != 0)
            {
                return this.order - other.order;
            }
            else
            {
                return -1;
            }
        }
        else
        {
            if (other.quantity != 0)
            {
                return 1;
            }
            else
            {
                return this.order - other.order;
            }
        }
    }
}
