/*
 * Serializable settings for the About presenter: version info, the assembly holding help
 * resources, the help resource name and a website link. Equality, hash code and cloning are
 * delegated to SimpleEqualsAndHashcode, and all four properties carry its attribute.
 */
using System;
using System.Reflection;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  [Serializable]
  public class AboutPresenterConfig : ICloneable {
    [SimpleEqualsAndHashcode]
    public VersionInfo VersionInfo { get; set; }

    [SimpleEqualsAndHashcode]
    public Assembly ResourceAssembly { get; set; }

    [SimpleEqualsAndHashcode]
    public String HelpContentResourceStreamName { get; set; }

    [SimpleEqualsAndHashcode]
    public String AppWebsiteLink { get; set; }

    public override bool Equals( object obj ) { return SimpleEqualsAndHashcode.Equals( this, obj ); }
    public override int GetHashCode() { return SimpleEqualsAndHashcode.GetHashCode( this ); }
    public virtual object Clone() { return SimpleEqualsAndHashcode.Clone( this ); }
  }
}
