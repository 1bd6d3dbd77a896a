/*
 * Serializable settings for the feedback presenter: version info, destination address, subject and
 * a body format string. Equality, hash code and cloning are delegated to SimpleEqualsAndHashcode,
 * and all four properties carry its attribute.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  [Serializable]
  public class SendFeedbackPresenterConfig : ICloneable {
    [SimpleEqualsAndHashcode]
    public VersionInfo VersionInfo { get; set; }

    [SimpleEqualsAndHashcode]
    public String FeedbackEmailAddress{ get; set; }

    [SimpleEqualsAndHashcode]
    public String FeedbackEmailSubject { get; set; }

    [SimpleEqualsAndHashcode]
    public String FeedbackEmailBodyFormat { get; set; }

    public override bool Equals( object obj ) { return SimpleEqualsAndHashcode.Equals( this, obj ); }
    public override int GetHashCode() { return SimpleEqualsAndHashcode.GetHashCode( this ); }
    public virtual object Clone() { return SimpleEqualsAndHashcode.Clone( this ); }
  }
}
