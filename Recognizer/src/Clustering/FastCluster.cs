using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Recognizer;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Runs hierarchical clustering through the native "clac" library, and returns n-1 merge links.
    /// </summary>
    public static class FastCluster
    {
        public enum method_codes
        {
            METHOD_METR_SINGLE = 0,
            METHOD_METR_COMPLETE = 1,
            METHOD_METR_AVERAGE = 2,
            METHOD_METR_WEIGHTED = 3,
            METHOD_METR_WARD = 4,
            METHOD_METR_CENTROID = 5,
            METHOD_METR_MEDIAN = 6
        }


        /*
        INPUT
        integer method: clustering method
        single linkage = 0
        complete linkage = 1
        UPGMA = 2
        WPGMA = 3
        Ward method = 4
        UPGMC = 5
        WPGMC = 6
        integer n: number of objects
        double* D: distance matrix. Distances are expected as a vector D of length
        n*(n-1)/2. D[0] is the distance between objects 0 and 1, D[1] is the distance between objects 0 and 2, etc. Distances must be strictly positive.
        */

        public struct FastLink
        {
            public int ind1;
            public int ind2;
            public double dist;  // distance
            public int idx1;     // index in merge of link 1
            public int idx2;     // index in merge of link 2
        }

        [DllImport("clac", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CSCLAC(method_codes method, int n, IntPtr distances);



        public static List<FastLink> Cluster(double[,] distances, method_codes method)
        {
            int n = distances.GetLength(0);
            
            // Packs the upper triangle row by row. For n=4 that is 6 values:
            // (0,1),(0,2),(0,3),(1,2),(1,3),(2,3).
            int len = n * (n - 1) / 2;
            double[] d = new double[len];
            int c = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    d[c++] = distances[i, j];
                }
            }

            // Pinned so the native code can read a fixed address during the call.
            GCHandle pinnedArray = GCHandle.Alloc(d, GCHandleType.Pinned);
            IntPtr pointer = pinnedArray.AddrOfPinnedObject();

            IntPtr address = CSCLAC(method, n, pointer);

            int size = Marshal.SizeOf(typeof(FastLink));
            List<FastLink> res = new List<FastLink>();

            // Reads n-1 consecutive structs from native memory. The managed layout of FastLink
            // must match the native one.
            for (int k = 0; k < n - 1; ++k)
            {
                res.Add((FastLink)Marshal.PtrToStructure(address, typeof(FastLink)));
                address += size;
            }

            pinnedArray.Free();

            return res;
        }
    }
}
