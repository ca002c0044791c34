/*
 * Opens a .ptf trend data file and exposes it as a VirtualDataProvider that reads scan data from
 * the file on demand. OpenDataFile reads the header and data marks, sizes the provider's blocks
 * from the tag count, and hooks OnReqBlockData, which the provider calls with a range to fill. The
 * display setting comes from DisplaySettingHelper when it loads one from the file, and from the
 * header otherwise. LoadAllDataBlock casts the provider, so it needs a successful OpenDataFile
 * first. Block-wise loading and raw data access throw NotSupportedException.
 */
using LibChannelMath;
using MelviRix.Data.Core;
using MelviRix.Data.DataFileAccess;
using MelviRix.Data.Provider;
using MelviRix.Message;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace MelviRix.Monitor
{
    class TrendDataFileReader : IDataFileReader
    {
        /// <summary>
        /// ファイル拡張名
        /// </summary>
        public const string FileExtName = ".ptf";

        /// <summary>
        /// データブロックサイズ
        /// 注：
        /// 各ファイルをデータブロック毎に読み込んだ場合は、
        ///       データブロックあたり20万ポイントとする。
        ///       (MemDataProviderの制限値よりも下）
        /// </summary>
        private const int dataBlockSize = 200000;

        /// <summary>
        /// Null until OpenDataFile succeeds, and reset to null at the start of each open, so a
        /// failed open leaves no provider.
        /// </summary>
        private IDataProvider provider;

        private string dataFile;

        private DisplaySetting displaySetting;

        private string deviceSerialNo = "";

        /// <summary>
        /// The header's data count, updated only when the header read succeeds.
        /// </summary>
        private long fileDataNum;

        public TrendDataFileReader()
        {
            provider = null;
            dataFile = "";

            displaySetting = null;
        }

        public string DeviceSerialNo { get { return deviceSerialNo; } }

        public long FileDataNum { get { return fileDataNum; } }
        /// <summary>
        /// データファイルのデータブロックを取り扱うデータプロバイダを取得する。
        /// </summary>
        /// <returns></returns>
        public IDataProvider GetDataProvider()
        {
            return provider;
        }

        /// <summary>
        /// 表示設定を取得する。
        /// </summary>
        /// <returns></returns>
        public DisplaySetting GetDisplaySetting()
        {
            return displaySetting;
        }

        /// <summary>
        /// データファイルを開く
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool OpenDataFile(string path)
        {
            // The path is kept even when the open fails; OnReqBlockData reads from it later.
            this.dataFile = path;
            this.provider = null;

            List<TagInfo> tagInfoList = null;
            long serialNum = -1;
            DateTime startTime = DateTime.MinValue;
            double interval = 1.0;
            int dataNum = 0;
            List<DataMark> dataMarks = null;
            ErrorCode ec = ErrorCode.IDS_ERR_SUCCESS;
            if (File.Exists(this.dataFile))
            {
                DisplaySetting dispSetting = null;
                Guid quickDispId = Guid.Empty;

                // The device serial number is written straight into its field by this call.
                ec = DataFileAccess.ReadDataFileInfo(this.dataFile, out tagInfoList, out serialNum,
                    out startTime, out interval, out dataNum, out dispSetting, out quickDispId, out this.deviceSerialNo);

                if (ErrorCode.IDS_ERR_SUCCESS == ec)
                {
                    this.fileDataNum = dataNum;
                    ec = DataFileAccess.ReadDataMarks(this.dataFile, out dataMarks);
                }

                if (ErrorCode.IDS_ERR_SUCCESS == ec)
                {
                    // File marks are copied into the provider before the request handler is
                    // attached. A failed mark read leaves provider null and returns false.
                    int blockMaxDataNum = this.CalcBlockDataNum(tagInfoList);
                    var op = new VirtualDataProvider(tagInfoList, serialNum, startTime, interval, dataNum, blockMaxDataNum, true, false);
                    if (dataMarks != null && dataMarks.Count > 0)
                    {
                        for (int j = 0; j < dataMarks.Count; j++)
                        {
                            op.AppendMark(dataMarks[j]);
                        }
                    }
                    op.ReqDataEvent += this.OnReqBlockData;
                    this.provider = op;

                    if (false == this.LoadDisplaySetting())
                    {
                        // 表示設定は、ここで読み込んだ設定を使用する
                        this.displaySetting = dispSetting;
                    }
                }
            }
            else
            {
                ec = ErrorCode.IDS_ERR_FILE_NOT_FOUND;
            }
            return ec == ErrorCode.IDS_ERR_SUCCESS;
        }

        /// <summary>
        /// 全てのデータブロックを読み込む
        /// </summary>
        /// <returns></returns>
        public bool LoadAllDataBlock(BackgroundWorker work, int fileIndex, int fileNum)
        {
            // Spreads progress over the files: with 4 files, file index 1 at 50% reports (int)(25
            // + 12.5) = 37.
            double progressPerGroup = (100.0 / fileNum);

            return ((VirtualDataProvider)(this.provider)).LoadAllData((double progress) =>
            {
                int progressValue = (int)(fileIndex * progressPerGroup + progress / 100.0 * progressPerGroup);
                work.ReportProgress(progressValue);
            });
        }

        public bool LoadDataBlock(int dataNum)
        {
            throw new NotSupportedException();
        }

        public void GetData(int chIndex, long startNo, long endNo, out byte[] dataBytes)
        {
            throw new NotSupportedException();
        }


        private bool OnReqBlockData(object sender, ref long start, ref long end, out byte[] data)
        {
            data = null;
            ErrorCode ec = ErrorCode.IDS_ERR_SUCCESS;
            // The range is passed by reference to ReadScanData. data stays null and false is
            // returned when the path is empty or the file no longer exists.
            if (this.dataFile.Length > 0 && File.Exists(this.dataFile))
            {
                ec = DataFileAccess.ReadScanData(this.dataFile, ref start, ref end, out data);
            }
            else
            {
                ec = ErrorCode.IDS_ERR_FILE_NOT_FOUND;
            }
            return ec == ErrorCode.IDS_ERR_SUCCESS;
        }

        /// <summary>
        /// データファイルから表示設定データを取り込む
        /// </summary>
        /// <returns></returns>
        private bool LoadDisplaySetting()
        {
            bool isSuccess = false;
            // If the load fails, the current display setting is left unchanged.
            var disp = new DisplaySetting(50, 50);
            if (DisplaySettingHelper.LoadDisplaySetting(disp, this.dataFile))
            {
                displaySetting = disp;
                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// データ取り込み時に使用するデータブロックのデータ数を計算する
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        private int CalcBlockDataNum(List<TagInfo> tags)
        {
            // 全パルスデータデータを読み込むがメモリエラー（CException: Memory allocation failed。
            // 要求されたサイズ=21474836444バイトで例外が発生）になることへの対処で実施

            // データ取り込み時に使用するデータブロックのデータ数を計算する 
            int dataNum = dataBlockSize / tags.Count;

            // データ取り込み時に使用するメモリデータプロバイダのデータ数を計算する 
            MemDataProvider.CheckMaxDataNum(ref dataNum, false);

            // dataBlockSize is shared among the tags, so 8 tags give 25000 points per block;
            // CheckMaxDataNum may then change the count through its ref argument.
            return dataNum;
        }
    }
}
