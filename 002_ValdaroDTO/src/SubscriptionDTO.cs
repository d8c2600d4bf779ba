/*
 * Describes a subscription by ID, title and description, with an optional day count that is absent
 * when the three-argument constructor is used.
 */
using System;

namespace Valdaro.DTO
{
    public class SubscriptionDTO
    {
        private uint id;
        private string title;
        private string description;
        /// <summary>
        /// Nullable so null can mean no count was given, distinct from a real 0.
        /// </summary>
        private int? daysLeft;

        public SubscriptionDTO(uint id, string title, string description, int daysLeft)
        {
            this.id = id;
            this.title = title;
            this.description = description;
            this.daysLeft = daysLeft;
        }

        public SubscriptionDTO(uint id, string title, string description)
        {
            this.id = id;
            this.title = title;
            this.description = description;
            this.daysLeft = null;
        }

        public uint ID { get { return this.id; } }
        public string Title { get { return this.title; } }
        public string Description { get { return this.description; } }
        public Nullable<int> DaysLeft { get { return this.daysLeft; } }
    }
}
