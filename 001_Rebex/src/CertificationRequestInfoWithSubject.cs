/*
 * A request-info node that also exposes its subject name, either taken from the constructor or
 * rebuilt after decoding.
 */
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class CertificationRequestInfoWithSubject : PublicKeyNode
{
	// Fields
	DistinguishedName tvdi;

	// Methods
	public CertificationRequestInfoWithSubject()
	{
	}

	public CertificationRequestInfoWithSubject(DistinguishedName subjectName)
		: base(subjectName.ToArray())
	{
		this.tvdi = subjectName;
	}

	// Properties
	public DistinguishedName Subject { get { return this.tvdi; } }

	public override void yueu()
	{
		base.yueu();

		// This runs after base.yueu, and the subject is then parsed again from the raw bytes held
		// in dbnz.
		this.tvdi = new DistinguishedName(this.dbnz);
	}
}
