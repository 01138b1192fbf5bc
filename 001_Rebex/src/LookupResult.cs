using Rebex.IO.FileSystem.Internal;

/// <summary>
/// A class representing result of a node lookup
/// </summary>
internal class LookupResult
{
	/// <summary>
	/// Gets a value indicating whether the lookup has successfully found a node
	/// </summary>
	public bool HasNode { get { return this.Node != null; } }

	/// <summary>
	/// Gets the found node, or null if the lookup has not found the desired node.
	/// </summary>
	public IVfsNode Node { get; private set; }

	/// <summary>
	/// Gets details about the result.
	/// Currently only used to describe errors.
	/// </summary>
	public string ErrorMessage { get; private set; }

	private LookupResult()
	{
		this.Node = null;
		this.ErrorMessage = string.Empty;
	}

	/// <summary>
	/// Generates a LookupResult containing error message, and result == null
	/// </summary>
	public static LookupResult FromError(string errorMessage)
	{
		if (errorMessage == null)
		{
			throw new System.ArgumentNullException(nameof(errorMessage));
		}

		var result = new LookupResult();
		result.ErrorMessage = errorMessage;

		return result;
	}

	/// <summary>
	/// Generates a LookupResult containing <see cref="IVfsNode"/>
	/// </summary>
	public static LookupResult FromNode(IVfsNode targetNode)
	{
		if (targetNode == null)
		{
			throw new System.ArgumentNullException(nameof(targetNode));
		}

		var result = new LookupResult();
		result.Node = targetNode;

		return result;
	}
}
