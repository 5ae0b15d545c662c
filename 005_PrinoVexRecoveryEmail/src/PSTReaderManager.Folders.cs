using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using TORTEZA.SysMessagingItems;
using TORTEZA.Reader.Reader2;

namespace PrinoVex.Recovery.Email
{
    public abstract partial class PSTReaderManager
    {
        public delegate void OnItemFound(object p_objParams);
        internal delegate void OnProgress(int p_iPercentage, long p_lBytesRead);
        internal OnProgress aa;
        internal OnProgress ab;
        internal OnProgress ac;
        internal void addDefaultFolderObject(long p0, ref DataTable p1) { throw new NotImplementedException(); }
        internal void addMissingParentFolders() { throw new NotImplementedException(); }
        internal void addMissingRootFolder() { throw new NotImplementedException(); }
        public static bool CheckFileFormat(string p0, out PSTReaderManager p1, bool p2, string p3, string p4, TORTEZA.Reader.Reader2.CreateParam p5) { throw new NotImplementedException(); }
        internal bool checkFilter(object p0, DataRow p1) { throw new NotImplementedException(); }
        internal string GetFileExtension(string p0) { throw new NotImplementedException(); }
        internal void getMailItemType(ref int p0, ref MessageItem p1, ref MessageItem.listdata p2) { throw new NotImplementedException(); }
        internal bool getPathUsingParent(Folder p0, out string p1, Folder[] p2) { throw new NotImplementedException(); }
        internal void initEmailListByFolders() { throw new NotImplementedException(); }
        internal bool isEventRegistered(int p0) { throw new NotImplementedException(); }
        internal bool IsSysFolder(string p0) { throw new NotImplementedException(); }
        internal object MapObjectByItemType(BTreeDescLeafNode p0, DataTable p1, DataTable p2, DataRow p3, int p4, ref object p5) { throw new NotImplementedException(); }
        internal void raiseAllFolderEvents(bool p0, bool p1) { throw new NotImplementedException(); }
        internal void RaiseMailBoxFoundEvent() { throw new NotImplementedException(); }
        internal void RemoveDid(long p0) { throw new NotImplementedException(); }
        internal void updateReaderPercentage(int p0) { throw new NotImplementedException(); }
    }
}
