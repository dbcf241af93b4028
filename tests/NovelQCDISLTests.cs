/*
 * xUnit checks of the plug-in as seen from outside. Its creator must list exactly one class and
 * build it by name, and an unknown name must give null. The process unit must copy the detector
 * number, the isotope and the X image's acquisition time into its results. Calculate must refuse
 * before any images are set. The private raw-data writer must put every frame of the detector into
 * its file. Each test builds its own DISLProcessUnit and calls Release on it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelQCDetIntrinsicSpatialNonLinearityActivityNS;
using Xunit;

namespace NovelQCDISL.Tests
{
    public class NovelQCDISLTests
    {
        [Fact]
        public void PluginCreatesItsActivityByNameAndNothingForAnUnknownName()
        {
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();

            // Assert.Single fails unless GFClassList holds exactly one name, and returns that name
            // for the checks that follow.
            string strName = Assert.Single(creator.GFClassList);
            var activity = Assert.IsType<NovelQCDetIntrinsicSpatialNonLinearityActivity>(creator.CreateObject(strName));
            Assert.Equal(strName, activity.ActivityName);
            // A class name the plug-in does not list must give null rather than an object or an
            // exception.
            Assert.Null(creator.CreateObject("NovelQCDetIntrinsicUniformityActivity"));
        }

        [Fact]
        public void ProcessUnitReportsItsDetectorAndTheImagesIsotopeAndAcquisitionTime()
        {
            DateTime dtAcquisition = new DateTime(2026, 12, 1, 9, 30, 0);
            NovelInstance instX = new NovelInstance { RadionuclideName = "Tc-99m", AcquisitionDateTime = dtAcquisition };
            // The Y image is five minutes later than the X image, so the dtQC check below shows
            // that the X image's time is the one reported.
            NovelInstance instY = new NovelInstance { RadionuclideName = "Tc-99m", AcquisitionDateTime = dtAcquisition.AddMinutes(5) };
            DISLProcessUnit processUnit = new DISLProcessUnit();

            // The detector number passed here, 2, is the value nDetectorSn must carry.
            processUnit.SetSpatialNonLinearityData(instX, instY, 2);

            Assert.Equal(2, processUnit.DislResults.nDetectorSn);
            Assert.Equal("Tc-99m", processUnit.DislResults.strIsotope);
            Assert.Equal(dtAcquisition, processUnit.DislResults.dtQC);
            processUnit.Release();
        }

        [Fact]
        public void CalculateRefusesWhileNoImagesAreSet()
        {
            DISLProcessUnit processUnit = new DISLProcessUnit();

            // SetSpatialNonLinearityData was never called, so Calculate must return false.
            Assert.False(processUnit.Calculate());
            processUnit.Release();
        }

        [Fact]
        public void RawDataFileHoldsEveryFrameOfTheDetector()
        {
            NovelInstance inst = new NovelInstance { Width = 4, Height = 4 };
            inst.nMDetectorModule.listDetectorInfoSQ.Add(new DicomFileAPI.NMDetectorItem());
            // The values 1 to 32 are split into two 16-pixel frames of a 4 × 4 image, both tagged
            // detector 1. The expected file is both frames back to back: 32 values, 64 bytes.
            ushort[] pixels = Enumerable.Range(1, 32).Select(i => (ushort)i).ToArray();
            inst.Frames.Add(new NovelFrame(1, pixels[..16]));
            inst.Frames.Add(new NovelFrame(1, pixels[16..]));
            DISLProcessUnit processUnit = new DISLProcessUnit();
            processUnit.SetSpatialNonLinearityData(inst, inst, 1);
            // The GUID in the file name keeps concurrent runs from writing to the same temp file.
            string strDataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "InputX.dat");

            // Calculate() writes this file after the parameter files, whose error path names WPF's MessageBox
            object bRes = typeof(DISLProcessUnit).GetMethod("SaveInputDataFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(processUnit, new object[] { strDataFile, inst, 0f });

            // The writer is private, so it is reached by reflection, and Invoke hands back its
            // bool result boxed.
            Assert.True((bool)bRes);
            byte[] bytes = File.ReadAllBytes(strDataFile);
            // The bytes are read back as 16-bit values in machine order. Equality with pixels
            // shows both frames were written in list order and the file holds nothing else.
            ushort[] written = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, written, 0, bytes.Length);
            Assert.Equal(pixels, written);
            File.Delete(strDataFile);
            processUnit.Release();
        }
    }
}
