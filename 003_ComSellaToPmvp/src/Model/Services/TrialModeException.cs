/*
 * Exception subclass with a parameterless constructor and one that takes a message.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services {
  public class TrialModeException : Exception {
    public TrialModeException() {}
    public TrialModeException( String msg ) : base( msg ) {}
  }
}
