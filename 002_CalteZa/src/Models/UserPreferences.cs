/*
 * Stores the counts for a user's travel party and the user's favourite categories and transport
 * means, starting from zero counts and empty lists.
 */
using System;
using System.Collections.Generic;

namespace CalteZa.Models
{
    public class UserPreferences
    {
        public int accessibility { get; set; }
        public int adults { get; set; }
        public int young_people { get; set; }
        public int child { get; set; }

        public string Children
        {
            get
            {
                // Exposes child as text, e.g. 2 gives "2".
                return this.child.ToString();
            }
        }

        public LinkedList<Category> favourite_categories { get; set; }
        public LinkedList<TransportMeans> favourite_transport_means { get; set; }

        public UserPreferences()
        {
            favourite_categories = new LinkedList<Category>();
            favourite_transport_means = new LinkedList<TransportMeans>();
            this.accessibility = 0;
            this.adults = 0;
            this.young_people = 0;
            this.child = 0;
        }

        public void addCategory(Category c)
        {
            // Contains scans the list using Category's equality, so adding an item already present
            // is ignored and the list stays free of duplicates.
            if (!favourite_categories.Contains(c))
            {
                favourite_categories.AddLast(c);
            }
        }

        public void addTransportMeans(TransportMeans t)
        {
            favourite_transport_means.Contains(t);
            // Same duplicate check as addCategory, using TransportMeans equality.
            if (!favourite_transport_means.Contains(t))
            {
                favourite_transport_means.AddLast(t);
            }
        }

        public void removeTransportMeans(TransportMeans t)
        {
            // Removes the first matching entry; an absent one leaves the list unchanged.
            favourite_transport_means.Remove(t);
        }

        public void removeCategory(Category c)
        {
            favourite_categories.Remove(c);
        }

        public bool contains(TransportMeans t)
        {
            return favourite_transport_means.Contains(t);
        }

        public bool contains(Category c)
        {
            return favourite_categories.Contains(c);
        }

        public void upAdults()
        {
            this.adults++;
        }

        /// <summary>
        /// No lower bound is checked, so at 0 a call leaves adults at -1.
        /// </summary>
        public void downAdults()
        {
            this.adults--;
        }


    }
}
