/*
 * Wind model parameters that can be filled in two ways. XmlSerializer uses the parameterless
 * constructors and the XML element and attribute names. Alternatively, a GSWindConfig object is
 * copied field by field through the constructors that take GS types. Each nested class (Amplitude,
 * Sinusoid, Oscillations, Shadow, AngleDifference) has a matching copy constructor, and the outer
 * constructor calls them for each collection. Id and Description are XmlIgnore, so only the
 * GSWindConfig path sets them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using AlvaRen.Common.Providers;

namespace AlvaRen.Common.Config
{
  public sealed class WindConfig
  {
    /// <summary>
    /// When the element is absent, XML reading keeps 111 here and 20 for WindSpeedMean. The
    /// GSWindConfig constructor overwrites both.
    /// </summary>
    [XmlElement("seed")]
    public int Seed = 111;

    [XmlIgnore]
    public int Id;

    [XmlIgnore]
    public string Description;

    [XmlElement("windSpeedMean")]
    public float WindSpeedMean = 20f;

    [XmlElement("mean_wind_osci")]
    public bool HasMeanOscillation = false;

    [XmlElement("tws_ratio")]
    public float WindSpeedRatio;

    [XmlElement("twd_ratio")]
    public float WindDirectionRatio;

    [XmlElement("period_ratio")]
    public float PeriodRatio;

    [XmlElement("twd_offset")]
    public float WindDirectionOffset;

    /// <summary>
    /// This list has no initializer, so it stays null when its element is missing from XML. The
    /// same holds for Amplitudes.
    /// </summary>
    [XmlArray("sources_position"), XmlArrayItem("source")]
    public List<float> OffsetsX;

    [XmlArray("wind_amplitude_vs_tws"), XmlArrayItem("amp")]
    public List<Amplitude> Amplitudes;

    [XmlElement("oscillations")]
    public Oscillations WindOscillations;

    [XmlElement("windShadow")]
    public Shadow WindShadow;

    [XmlElement("windDirectionMean")]
    public float WindDirectionMean = 0;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor.
    /// </summary>
    public WindConfig() { }

    /// <summary>
    /// Copies every field from gs. Each GS collection is iterated directly, so a null collection in
    /// gs throws NullReferenceException.
    /// </summary>
    public WindConfig(GSWindConfig gs)
    {
      Id = gs._id;
      Description = gs.description;
      HasMeanOscillation = gs.mean_wind_osci;
      WindSpeedRatio = gs.tws_ratio;
      WindDirectionRatio = gs.twd_ratio;
      PeriodRatio = gs.period_ratio;
      WindDirectionOffset = gs.twd_offset;
      OffsetsX = new List<float>();
      // foreach casts each element to int, and Add then widens it to float.
      foreach(int offset in gs.source)
        OffsetsX.Add(offset);

      Amplitudes = new List<Amplitude>();
      foreach(var amp in gs.wind_amplitude_vs_tws )
        Amplitudes.Add(new Amplitude(amp));

      // These constructors iterate gs.sinusoid's and gs.windShadow's lists too, so those nested
      // objects and their lists must be non-null.
      WindOscillations = new Oscillations(gs.sinusoid);
      WindShadow = new Shadow(gs.windShadow);
      // Assigned after the other copies, and these replace the defaults of 111, 20 and 0.
      Seed = gs.Seed;
      WindSpeedMean = gs.WindSpeedMean;
      WindDirectionMean = gs.WindDirectionMean;
    }

    /// <summary>
    /// One entry of the wind_amplitude_vs_tws list, read from its tws, dTws and dTwd attributes.
    /// </summary>
    public sealed class Amplitude
    {
      [XmlAttribute("tws")]
      public float WindSpeed;

      [XmlAttribute("dTws")]
      public float DWindSpeed;

      [XmlAttribute("dTwd")]
      public float DWindDirection;

      public Amplitude() { }

      public Amplitude(GSWindConfig.GSWindConfigAmplitudeVsTWS gsAmp)
      {
        WindSpeed = gsAmp.tws;
        DWindSpeed = gsAmp.dTws;
        DWindDirection = gsAmp.dTwd;
      }
    }

    /// <summary>
    /// One sinu item: a period range from periodMin to periodMax, plus three correction values.
    /// </summary>
    public sealed class Sinusoid
    {
      [XmlAttribute("periodMin")]
      public float PeriodMin;

      [XmlAttribute("periodMax")]
      public float PeriodMax;

      [XmlAttribute("twsCorr")]
      public float WindSpeedCorr;

      [XmlAttribute("twdCorr")]
      public float WindDirectionCorr;

      [XmlAttribute("wlCorr")]
      public float WindLCorr;

      public Sinusoid() { }

      public Sinusoid(GSWindConfig.GSWindConfigSinusoidItem sinItem)
      {
        PeriodMin = sinItem.periodMin;
        PeriodMax = sinItem.periodMax;
        WindSpeedCorr = sinItem.twsCorr;
        WindDirectionCorr = sinItem.twdCorr;
        WindLCorr = sinItem.wlCorr;
      }
    }

    /// <summary>
    /// Both the local and mean lists use sinu item elements. Each list is null when its array
    /// element is missing from XML.
    /// </summary>
    public sealed class Oscillations
    {
      [XmlArray("local"), XmlArrayItem("sinu")]
      public List<Sinusoid> Local;

      [XmlArray("mean"), XmlArrayItem("sinu")]
      public List<Sinusoid> Mean;

      public Oscillations() { }

      public Oscillations(GSWindConfig.GSWindConfigSinusoid gsSin)
      {
        Local = new List<Sinusoid>();
        foreach(var loc in gsSin.local)
          Local.Add(new Sinusoid(loc));

        Mean = new List<Sinusoid>();
        foreach(var mea in gsSin.mean)
          Mean.Add(new Sinusoid(mea));
      }
    }

    public sealed class Shadow
    {
      [XmlElement("scaleFactor")]
      public float ScaleFactor;

      [XmlElement("dropOffRate")]
      public float DropOffRate;

      [XmlElement("twaCutOff")]
      public float AngleCutOff;

      [XmlElement("twaSpread")]
      public float AngleSpread;

      [XmlElement("coneSize")]
      public float ConeSize;

      /// <summary>
      /// A default of 10 applies on the XML path, and the copy constructor overwrites it.
      /// </summary>
      [XmlElement("hullLengthMultiplier")]
      public float HullLengthMultiplier = 10f;

      [XmlArray("upwind"),XmlArrayItem("value")]
      public List<AngleDifference> Upwind;

      [XmlArray("downwind"), XmlArrayItem("value")]
      public List<AngleDifference> Downwind;

      public Shadow() { }

      public Shadow(GSWindConfig.GSWindConfigWindShadow windShadow)
      {
        ScaleFactor = windShadow.scaleFactor;
        DropOffRate = windShadow.dropOffRate;
        AngleCutOff = windShadow.twaCutOff;
        AngleSpread = windShadow.twaSpread;
        ConeSize = windShadow.coneSize;
        HullLengthMultiplier = windShadow.hullLengthMultiplier;
        Upwind = new List<AngleDifference>();
        foreach(var wsItem in windShadow.upwind )
          Upwind.Add(new AngleDifference(wsItem));

        Downwind = new List<AngleDifference>();
        foreach(var wsItem in windShadow.downwind)
          Downwind.Add(new AngleDifference(wsItem));
      }

      /// <summary>
      /// One value item of the upwind or downwind list, with dAwa, dTws and dTwd attributes.
      /// </summary>
      public sealed class AngleDifference
      {
        [XmlAttribute("dAwa")]
        public float DWindAngle;

        [XmlAttribute("dTws")]
        public float DWindSpeed;

        [XmlAttribute("dTwd")]
        public float DWindDirection;

        public AngleDifference() { }

        public AngleDifference(GSWindConfig.GSWindConfigWindShadowItem wsItem)
        {
          DWindAngle = wsItem.dAwa;
          DWindSpeed = wsItem.dTws;
          DWindDirection = wsItem.dTwd;
        }
      }
    }
  }
}
