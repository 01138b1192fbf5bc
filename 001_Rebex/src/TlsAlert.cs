/*
 * Immutable description of one alert: its level, its description and which side produced it. It is
 * validated on construction and compared on all three fields.
 */
using System;

internal class TlsAlert : IEquatable<TlsAlert>
{
	public const int AlertSize = 2;

	private StatusCode2 level;

	private MessageKind description;

	private ValueKind source;

	public StatusCode2 Level
	{
		get
		{
			return level;
		}
		private set
		{
			level = value;
		}
	}

	public MessageKind Description
	{
		get
		{
			return description;
		}
		private set
		{
			description = value;
		}
	}

	public ValueKind Source
	{
		get
		{
			return source;
		}
		private set
		{
			source = value;
		}
	}

	/// <summary>
	/// The two-argument form defaults Source to Primary, which IsLocal reports as a locally
	/// generated alert.
	/// </summary>
	public TlsAlert(StatusCode2 alertLevel, MessageKind alertDescription)
		: this(alertLevel, alertDescription, ValueKind.Primary)
	{
	}

	public TlsAlert(StatusCode2 alertLevel, MessageKind alertDescription, ValueKind alertSource)
	{
		TlsValueHelper.ValidateAlertLevel(alertLevel);
		TlsValueHelper.ValidateAlertDescription(alertDescription);
		// The default ValueKind is refused, so Source always names a side explicitly.
		if (alertSource == default(ValueKind))
		{
			throw new ArgumentException("alertSource");
		}
		Level = alertLevel;
		Description = alertDescription;
		Source = alertSource;
	}

	public bool IsRemote()
	{
		// Secondary is what AlertReader assigns to alerts decoded from the wire. An alert whose
		// Source is neither Primary nor Secondary is neither remote nor local.
		return Source == ValueKind.Secondary;
	}

	public bool IsLocal()
	{
		return Source == ValueKind.Primary;
	}

	public bool Equals(TlsAlert other)
	{
		if (object.ReferenceEquals(null, other))
		{
			return false;
		}
		if (object.ReferenceEquals(this, other))
		{
			return true;
		}
		if (Level == other.Level && Description == other.Description)
		{
			return Source == other.Source;
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
		{
			return false;
		}
		if (object.ReferenceEquals(this, obj))
		{
			return true;
		}
		// The exact runtime type must match, so an instance of a derived type never equals a base
		// instance.
		if (obj.GetType() != GetType())
		{
			return false;
		}
		return Equals((TlsAlert)obj);
	}

	public override int GetHashCode()
	{
		// Level is multiplied by 397 before XORing. For Level 2 and Description 40, the first two
		// terms give 794 ^ 40 = 818, and then Source is XORed in.
		return ((byte)Level * 397) ^ (byte)Description ^ (int)Source;
	}

	public string GetDescriptionText()
	{
		return TlsValueHelper.GetAlertDescriptionName(Description);
	}

	public override string ToString()
	{
		return string.Format("Alert:{0}, Level:{1}, Source:{2}", TlsValueHelper.GetAlertDescriptionName(Description), TlsValueHelper.GetAlertLevelName(Level), TlsValueHelper.GetEndpointName(Source));
	}
}
