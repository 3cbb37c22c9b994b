/*
 * Picks the work and store for a transfer, then opens the Execute screen. A work can be entered by
 * hand or by scanning a barcode, either through key events from a hardware scanner or through the
 * device camera. Both scanning routes end in FillFields, which looks up an in-progress work by
 * number, validates the form and opens Execute at once. Execute receives SetData as its callback,
 * so a completed transfer resets the form.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Content.PM;

using Optimum.Library;

using ZXing.Mobile;

namespace Optimum.Grg.Actions.TransferWorkNewArticles
{
    [Activity(ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.KeyboardHidden)]
    [Library.Permission("Mbl.TrnWrkNewArticles")]
    internal class Parameters : PageActivity, ISave
    {
        private Scanner _scanner;
        private MediaPlayer _player;
        protected General general = new General();
        /// <summary>
        /// Buffer for key-by-key barcode input, cleared after each suffix character whether the
        /// lookup succeeds or fails.
        /// </summary>
        protected string barCode = string.Empty;

        public Parameters() : base(false) { }

        public override bool OnKeyUp(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            try
            {
                // Characters accepted by Settings are appended via DisplayLabel until a suffix
                // character ends the code; other keys are ignored here but still passed to the
                // base.
                if (Settings.IsBarCodeCharacter((char)e.UnicodeChar)) barCode += e.DisplayLabel;
                else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar)) 
                {
                    try
                    {
                        FillFields(barCode);
                    }
                    catch (Exception ex)
                    {
                        ex.ShowError();
                    }
                    finally
                    {
                        barCode = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ShowError();
                return base.OnKeyUp(keyCode, e);
            }

            return base.OnKeyUp(keyCode, e);
        }

        protected override List<Page> CreatePages()
        {
            return new List<Page>() { general };
        }

        protected override List<XAction> CreateActions()
        {
            var actions = new List<XAction>()
            {
                new XAction(R.scanWithDeviceCamera,Resource.Drawable.scan,ScanWithDeviceCamera, true)
            };
            // The camera action comes before the base actions in the list.
            actions.AddRange(base.CreateActions());
            return actions;
        }

        protected override void SetData()
        {
            // The store falls back to the module default and the work is cleared, which also
            // happens after each completed transfer.
            general.storeId.Value = Trd.Module.GetDefaultStoreId();
            general.workId.ClearValue();
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();
            ShowExecute();
        }

        private async void ScanWithDeviceCamera()
        {
            try
            {
                // Because the method is async void, failures must be caught here; a null result or
                // empty text is ignored.
                var result = await Scanner.Scan(new MobileBarcodeScanningOptions { PureBarcode=true });
                if (result != null && result.Text.HasValue())
                {
                    Player.Start();
                    FillFields(result.Text);
                }
            }
            catch (Exception ex)
            {
                ex.ShowError();
            }
        }

        private void FillFields(string barcode)
        {
            try
            {
                // The barcode has the form type prefix, dash, work number: for "AB-123" index is
                // 2, the prefix "AB" must be in GrgTrnTypes and "123" is looked up. A missing dash
                // or a leading dash fails.
                var index = barcode.IndexOf('-');
                if (index > 0 && Settings.GrgTrnTypes.Contains(barcode[..index]))
                {
                    // Only a work whose process has InProgress status matches.
                    var workId = Tools.GetDataCell(
                        Tools.Arguments(@"
							select T1.Id
							from Works T1
								join Processes T2 on T2.Id = T1.ProcessId
							where T1.No = {0}
								and T2.Status = {1}
						", barcode.Substring(index + 1, barcode.Length - (index + 1)).ToSql(), ((int)Wrk.PrcStatus.Option.InProgress).ToSql()),
						Settings.Server).ToInt();

                    if (workId.HasValue)
                    {
                        general.workId.Value = workId;
                        ValidateSave();
                        ShowExecute();
                    }
                    else throw new Exception(R.xSpecified_job_number_does_not_exist);
                }
                else throw new Exception(R.xBar_code_document_type_is_not_specified_or_is_invalid);
            }
            catch (Exception ex)
            {
                ex.ShowError();
            }
        }

        protected virtual void ShowExecute()
        {
            // Both fields must hold values, because Value on an empty nullable throws.
            Execute.Show(this, general.workId.Value.Value, general.storeId.Value.Value, () => SetData());
        }

        protected class General : Page
        {
            public WorkId.Editor workId = new WorkId.Editor(R.workId);
            public Trd.StoreId.Editor storeId = new Trd.StoreId.Editor(R.storeId);

            public General() : base(Texts.general) { }

            protected override void CreatePage()
            {
                AddFragment(new Entry(workId));

                // When WrkStoreId is set in GrgSettings, the stores returned by SubStores for it
                // are excluded from the store choices.
                var wrkStoreId = Tools.GetDataCell("select WrkStoreId from GrgSettings", Settings.Server).ToInt();
                if (wrkStoreId.HasValue) storeId.SqlWhere = Tools.Arguments(@"
                    Stores.Id not in (select Id from SubStores({0}))", Tools.ToSql(wrkStoreId));

                AddFragment(new Entry(storeId));
            }

            public override void OnResume()
            {
                try
                {
                    base.OnResume();
                    // Focus returns to the work field each time the page resumes.
                    workId.View.RequestFocus();

                }
                catch (Exception ex)
                {
                    ex.ShowError();
                }
            }
        }

        private Scanner Scanner
        {
            // The scanner and the player are created on first use and reused afterwards.
            get { return _scanner ?? (_scanner = new Scanner(Application)); }
        }

        private MediaPlayer Player
        {
            get { return _player ?? (_player = MediaPlayer.Create(this, Resource.Raw.Beep)); }
        }
    }
}
