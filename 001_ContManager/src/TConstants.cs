/*
 * Shared enumerations for ports, views, folders, flags, merging and selection, plus an internal
 * class with a static dictionary field.
 */
using System;
using System.Collections.Generic;

namespace ContManager
{
    internal class TC
    {
        
        internal static Dictionary<string, int> al;


    }   
    
    /// <summary>
    /// The factory builds inputs with ELeft and outputs with ERight.
    /// </summary>
    public enum LinkDirection : byte
    {
        ERight = 0, ELeft = 1
    }
    
    public enum ViewType : byte
    {
        EUnknownView = 0,
        EPhysicalView = 1,
        ELogicalView = 2
    }

    public enum FolderState : int
    {
        /// <summary>
        /// EMinimized is the state ParseFolder gives to folders by default.
        /// </summary>
        EMinimized = 0,
        EFull
    }

    public enum ActionType : int
    {
        Connect = 0
    }

    public enum FlagsType : int
    {
        EInteger = 0, EDouble, EBitfield, EString
    }

    public enum Importance : int
    {
        [System.ComponentModel.Description("Неважно")]
        Low,
        [System.ComponentModel.Description("Важно")]
        Medium,
        [System.ComponentModel.Description("Очень важно")]
        High
    }

    public enum MergeType : int
    {
        ESingle = 0, EMin, EMax, ESum, EAllEqalToParam, EAnyEqalToParam, ESumEqalToParam,
        EAllGtThanParam, EAnyGtThanParam, ESumGtThanParam, EAllLtThanParam, EAnyLtThanParam, ESumLtThanParam
    }

    public enum WordView : int
    {
        ENormal = 0, EHex
    }

    public enum SelectionType : int
    {
        EGroup = 0, ESingle
    }

    /// <summary>
    /// ENone is the bit 0x01 rather than zero, so it can be combined with other directions and must
    /// be tested as a flag like the others.
    /// </summary>
    [Flags()]
    public enum ScrollDirection : int
    {
        ENone = 0x01, ELeft = 0x02, ERight = 0x04, EUp = 0x08, EDown = 0x10
    }
}
