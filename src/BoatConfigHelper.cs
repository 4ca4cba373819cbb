/*
 * Keeps an original boat config and an editable working copy in a ScriptableObject, with the sail
 * and trim curves mirrored into a compact ShortConfig. SetConfig stores the original and calls
 * Reset to rebuild both. GetConfig merges them back, taking the jib, gennaker and trim curves from
 * ShortConfig and everything else from EditableConfig.
 */
using System;
using UnityEngine;

public class BoatConfigHelper : ScriptableObject
{
    [SerializeField]
    public GSBoatConfig EditableConfig = new GSBoatConfig();

    [SerializeField]
    public ShortConfig ShortConfig = new ShortConfig();

    /// <summary>
    /// Not serialized, so after Unity reloads the asset this holds a fresh empty config until
    /// SetConfig runs again.
    /// </summary>
    [NonSerialized]
    GSBoatConfig m_origConfig = new GSBoatConfig();
    public GSBoatConfig OrigConfig { get { return m_origConfig; } }

    public void Reset()
	{
		EditableConfig = m_origConfig != null ? new GSBoatConfig(m_origConfig) : new GSBoatConfig();
		// Only the Jib, Gennaker and Trim parts present in the original overwrite ShortConfig;
		// missing ones keep their previous curves.
		if (m_origConfig != null && m_origConfig.Sails != null && ShortConfig != null)
		{
			if (null != ShortConfig.Sails)
			{
				if (null != m_origConfig.Sails.Jib)
				{
					ShortConfig.Sails.Jib = new ShortConfig.SailsSetup.SailSetup(m_origConfig.Sails.Jib);
				}
				if (null != m_origConfig.Sails.Gennaker)
				{
					ShortConfig.Sails.Gennaker = new ShortConfig.SailsSetup.SailSetup(m_origConfig.Sails.Gennaker);
				}
			}
			if (null != m_origConfig.Trim)
			{
				ShortConfig.Trim = new ShortConfig.TrimSetup(m_origConfig.Trim);
			}
		}
	}

	public void SetConfig(GSBoatConfig config)
	{
		m_origConfig = config;
		Reset();
	}

    public GSBoatConfig GetConfig()
	{
		GSBoatConfig conf = new GSBoatConfig(EditableConfig);
		conf.Sails.Jib = ShortConfig.Sails.Jib.ToGSBoatConfig(GSBoatConfig.SailSetup.Types.Jib);
		conf.Sails.Gennaker = ShortConfig.Sails.Gennaker.ToGSBoatConfig(GSBoatConfig.SailSetup.Types.Gennaker);
		// Damping and speed ratio come from the EditableConfig copy, because ShortConfig.TrimSetup
		// stores only the curve.
		conf.Trim = ShortConfig.Trim.ToGSBoatConfig(conf.Trim.AccelerationDamping, conf.Trim.DecelerationDamping, conf.Trim.SpeedRatio);

		return conf;
	}

}
