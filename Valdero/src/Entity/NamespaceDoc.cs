namespace Valdero.Entity
{
    /// <summary>
    /// The Valdero entity contains all the classes that represent constructions
    /// in domain model of Valdero. Since they're explicitly related by the model,
    /// like an <see cref="Application"/> contains some <see cref="WorkUnit"/>s
    /// and some <see cref="ModuleDependency"/>s and so on; they're also being
    /// bundled together into one assembly.
    /// </summary>
    /// <remarks>
    /// 	<para><see cref="Application"/> entity is employed in almost all Valdero schedulers to
    /// identify a job that being submitted by a client. Althought in some
    /// particular cases, there're some schedulers that may use another classes, which
    /// previous versions of the Valdero named them as <i>Application Class</i>, such
    /// as the <small>MapReduce</small> scheduler which, in Valdero, at that time, it 
    /// uses the class <i>MRApplication</i> to encapsulate the information of the
    /// job that being submitted. </para>
    /// 	<para>
    /// With regards to the <see cref="WorkUnit"/> entity as an unit of work in
    /// parallel execution. This is a central entity that always intact to all schedulers since this
    /// construction will be assigned to individual resources seprately
    /// as a self contained-executable component. Further more, the <i>WorkUnit</i>
    /// entity should be a serializable object.
    /// </para>
    /// </remarks>
    internal class NamespaceDoc
    {
    }
}
