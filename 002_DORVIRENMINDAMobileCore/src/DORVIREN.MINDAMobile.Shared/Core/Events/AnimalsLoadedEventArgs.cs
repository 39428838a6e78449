/*
 * Event data saying whether animals loaded and for which animal group BP number; private setters
 * fix both values at construction.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Events
{
	public class AnimalsLoadedEventArgs : EventArgs
	{
		public AnimalsLoadedEventArgs(bool animalsLoaded, string animalGroupBpNumber)
		{
            AnimalsLoaded = animalsLoaded;
            AnimalGroupBpNumber = animalGroupBpNumber;
		}
        public bool AnimalsLoaded { get; private set; }
        public string AnimalGroupBpNumber { get; private set; }
	}
}
