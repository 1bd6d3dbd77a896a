/*
 * Serializable config that adds nothing to SendFeedbackPresenterConfig and inherits all of its
 * settings.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  [Serializable]
  public class ReportBugPresenterConfig : SendFeedbackPresenterConfig {
  }
}
