using System.Collections.Generic;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Two elements with their positions in the clustered sequence and their distance.
    /// </summary>
    public struct Pair<T>
    {
        public T a;
        public T b;
        public int aID;
        public int bID;
        public double dist;

        public Pair(T a, T b, int aID, int bID, double dist)
        {
            this.a = a;
            this.b = b;
            this.aID = aID;
            this.bID = bID;
            this.dist = dist;
        }
    }

    /// <summary>
    /// A merge of the dendrogram: the two merged sides (a null link is a single element), all
    /// their elements, the merge distance and the pair of elements that made it.
    /// </summary>
    public class Link<T>
    {
        public Link<T> leftLink;
        public Link<T> rightLink;
        public List<T> leftElements;
        public List<T> rightElements;
        public List<T> elements;
        public double distance;
        public T a;
        public T b;

        public Link(Link<T> leftLink, Link<T> rightLink, List<T> leftElements, List<T> rightElements, List<T> elements, double distance, T a, T b)
        {
            this.leftLink = leftLink;
            this.rightLink = rightLink;
            this.leftElements = leftElements;
            this.rightElements = rightElements;
            this.elements = elements;
            this.distance = distance;
            this.a = a;
            this.b = b;
        }
    }
}
