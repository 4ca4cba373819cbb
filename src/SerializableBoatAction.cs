/*
 * Tracks the current and previous boat action and puts the fields that changed between them into a
 * byte-keyed dictionary for sending. Set shifts Current into Previous before copying in the new
 * action, so ToDictionary after each Set yields the changes since the prior Set. Previous starts
 * as DifferentThanDefault, so the first diff against the Default current reports changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;

public class SerializableBoatAction
{
    public BoatAction Current = BoatAction.Default();
    public BoatAction Previous = BoatAction.DifferentThanDefault();

    /// <summary>
    /// One dictionary is reused and never cleared, so keys written earlier keep their last values;
    /// hasUpdatedInput tells whether this call wrote anything.
    /// </summary>
    readonly Dictionary<byte, object> photonDictionary = new Dictionary<byte, object>();

    public Dictionary<byte, object> ToDictionary(out bool hasUpdatedInput)
    {
        hasUpdatedInput = false;
        if (Current.TapCheck != Previous.TapCheck)
        {
            photonDictionary[(byte)BoatAction.Fields.TapCheck] = Current.TapCheck;
            hasUpdatedInput = true;
        }
        if (Current.XAxis != Previous.XAxis)
        {
            // XAxis is written as its byte value.
            photonDictionary[(byte)BoatAction.Fields.XAxis] = (byte)Current.XAxis;
            hasUpdatedInput = true;
        }
        if (Current.Trim != Previous.Trim)
        {
            photonDictionary[(byte)BoatAction.Fields.Trim] = Current.Trim;
            hasUpdatedInput = true;
        }
        if (Current.SailSwitchToGennaker != Previous.SailSwitchToGennaker)
        {
            photonDictionary[(byte)BoatAction.Fields.SailSwitchToGennaker] = Current.SailSwitchToGennaker;
            hasUpdatedInput = true;
        }

        // NaN compares unequal to NaN, so two NaN targets pass this test; the inner check skips
        // that case. If only one side is NaN, the value is still written.
        if (Current.AngleTarget != Previous.AngleTarget)
        {
            // Cannot have all NaN for Byte deserialization
            if (!(float.IsNaN(Current.AngleTarget) && float.IsNaN(Previous.AngleTarget)))
            {
                photonDictionary[(byte)BoatAction.Fields.AngleTarget] = Current.AngleTarget;
                hasUpdatedInput = true;
            }
        }
        if (Current.IsAngleTargetHeading != Previous.IsAngleTargetHeading)
        {
            photonDictionary[(byte)BoatAction.Fields.IsAngleTargetHeading] = Current.IsAngleTargetHeading;
            hasUpdatedInput = true;
        }
        if (Current.PanicMode != Previous.PanicMode)
        {
            photonDictionary[(byte)BoatAction.Fields.PanicMode] = Current.PanicMode;
            hasUpdatedInput = true;
        }

        return photonDictionary;
    }

    /// <summary>
    /// Copying Current into Previous first keeps the last state for the diff; with the order
    /// reversed, both would end up equal and nothing would be reported.
    /// </summary>
    public void Set(BoatAction boatAction)
    {
        Previous.CopyFrom(Current);
        Current.CopyFrom(boatAction);
    }
}
