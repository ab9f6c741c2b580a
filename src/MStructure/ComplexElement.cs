using System;
using System.Collections.Generic;

namespace SynoBex.MStructure
{
    /// <summary>
    /// Abstract implementation of an M-structure element representing a complex element containing other IMStructElements.
    /// </summary>
    internal abstract class ComplexElement
    {
        /// <summary>
        /// The actual mapping child-name to children.
        /// </summary>
        protected IDictionary<String, IList<IMStructElement>> children = new Dictionary<String, IList<IMStructElement>>();

        /// <summary>
        /// The names of the children added using AddListElement.
        /// </summary>
        protected ISet<String> listChildNames = new HashSet<String>();

        /// <summary>
        /// ComplexElement constructor.
        /// </summary>
        protected ComplexElement() { }

        /// <summary>
        /// Add an element to this complex element. The child will be added to a list of children with the same name.
        /// </summary>
        /// <param name="element">The child to add. If 'NULL' this operation has no effect.</param>
        public virtual void AddListElement(IMStructElement element)
        {
            // Duplicates are kept, so repeated names accumulate in the same list.
            if(element != null)
            {
                this.listChildNames.Add(element.GetName());
                IList<IMStructElement> elList;
                if(this.children.TryGetValue(element.GetName(), out elList))
                {
                    elList.Add(element);
                }
                else
                {
                    elList = new List<IMStructElement>();
                    elList.Add(element);
                    this.children.Add(element.GetName(), elList);
                }
            }
        }

        /// <summary>
        /// Add an element to this complex element. The child will be added as a single element. 
        /// </summary>
        /// <param name="element">The child to add. If 'NULL' this operation has no effect.</param>
        ///<remarks>An ArgumentExcception will be thrown if the childs name has been previously added as a child using AddListElement.</remarks>
        public virtual void AddElement(IMStructElement element)
        {
            if(element != null)
            {
                IList<IMStructElement> elList;
                if(this.children.TryGetValue(element.GetName(), out elList))
                {
                    // Replacement is only allowed for names that were never list names and hold
                    // fewer than two elements; otherwise an ArgumentException is thrown.
                    if(elList.Count < 2 && !this.listChildNames.Contains(element.GetName()))
                    {
                        // the element has been previously added with AddElement... so no exception
                        // but the old element has to be removed!
                        elList.Clear();
                        elList.Add(element);
                    }
                    else
                    {
                        // usage of AddElement after AddListElement ... should not happen!
                        throw new ArgumentException("A list of elements with name '" + element.GetName() + "' already exists! Please use AddListElement(element) to add the gicen element to this list!");
                    }
                }
                else
                {
                    elList = new List<IMStructElement>();
                    elList.Add(element);
                    this.children.Add(element.GetName(), elList);
                }
            }
        }

        /// <summary>
        /// Adds a list of IMStructElements to the list of children of this ComplexElement.
        /// </summary>
        /// <param name="elementList">List of IMStructElements which shall be added to this ComplexElements children.</param>
        public void AddListElements(IList<IMStructElement> elementList)
        {
            // A null list is ignored, and null items inside it are skipped by AddListElement.
            if(elementList != null)
            {
                foreach(IMStructElement element in elementList)
                {
                    this.AddListElement(element);
                }
            }
        }

                /// <summary>
        /// Returns the number of children containing the given name.
        /// </summary>
        /// <param name="childName">The name to search for.</param>
        /// <returns>The number of children containing the name given.</returns>
        public int GetChildCount(string childName)
        {
            IList<IMStructElement> elList;
            int cnt = 0;
            // Returns 0 for unknown names instead of throwing.
            if(this.children.TryGetValue(childName, out elList))
            {
                cnt = elList.Count;
            }
            return cnt;
        }

        /// <summary>
        /// Returns the element(s) with the given name.
        /// </summary>
        /// <param name="key">The name of the Element(s).</param>
        /// <returns><c>null</c> if no element with the given name exists. Otherwise a list of IMStructElements with the given name.</returns>
        public IList<IMStructElement> GetChild(string key)
        {
            IList<IMStructElement> elements;
            this.children.TryGetValue(key, out elements);
            return elements;
        }

        /// <summary>
        /// Returns true if this ComplexElement contains a child with the given name. This method may be used to check for possible existence of elements!
        /// </summary>
        /// <param name="key">The key to search for.</param>
        /// <returns>True if a child with the given name exists. False otherwise.</returns>
        public bool ContainsChild(String key)
        {
            return this.children.ContainsKey(key);
        }
    }
}
