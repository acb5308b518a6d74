/*
 * Streams a print job through its request's header edits, rewriting header lines as the data
 * arrives in chunks. Initialize must run first: it stores the request and gets the modification
 * groups from the factory, and these groups are used up as lines are processed. Modify handles
 * newline-terminated lines, holds any unterminated tail for the next call, and passes data through
 * unchanged once every group is used up. GetRestOfBuffer, called at the end, returns the held tail
 * and logs the groups that were never fully applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobModification.HeaderModification.HeaderModifications;

namespace Spooler.JobModification.HeaderModification
{
    public class HeaderModifier : IHeaderModifier
    {
        private const RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private readonly IHeaderModificationFactory headerModificationFactory;
        private readonly ILogger<HeaderModification> logger;

        /// <summary>
        /// Groups still pending. ModifyLine and TryModifyLine remove groups as they finish, so this
        /// list shrinks as lines are processed.
        /// </summary>
        private List<IHeaderModificationGroup>? headerModificationGroups;
        private PrintRequest? request;
        /// <summary>
        /// Bytes after the last newline of the previous chunk, kept until a later chunk completes
        /// the line.
        /// </summary>
        private byte[] previousBuffer = new byte[0];

        public HeaderModifier(IHeaderModificationFactory headerModificationFactory, 
            ILogger<HeaderModification> logger)
        {
            this.headerModificationFactory = headerModificationFactory;
            this.logger = logger;
        }

        public bool ModificationNeeded => headerModificationGroups!.Any();

        public void Initialize(PrintRequest request)
        {
            this.request = request;
            headerModificationGroups = headerModificationFactory.Create(request);
        }

        public byte[] Modify(byte[] inputBuffer)
        {
            var buffer = MergeWithPreviousBuffer(inputBuffer);
            var position = 0;
            var outputBuffers = new List<byte[]>();

            // Scanning stops as soon as no group is left, and GetFinalBuffer then copies the
            // remainder unchanged. While groups are pending, a chunk holding lines A and B plus an
            // unterminated C yields the edited A and B, and C is held in previousBuffer.
            while (position < buffer.Length && headerModificationGroups!.Any())
            {
                var endOfLinePosition = Array.IndexOf(buffer, (byte) '\n', position);
                if (endOfLinePosition == -1)
                {
                    // Not all headers are in the first buffer. Additional buffers are needed.
                    break;
                }

                ModifyLine(buffer, position, endOfLinePosition, outputBuffers);

                position = endOfLinePosition + 1;
            }

            return GetFinalBuffer(outputBuffers, buffer, position);
        }

        /// <summary>
        /// When no group is pending, previousBuffer is already empty, so an empty array is
        /// returned.
        /// </summary>
        public byte[] GetRestOfBuffer()
        {
            if (!ModificationNeeded)
            {
                return new byte[0];
            }

            var notModifiedHeaders = string.Join(",", headerModificationGroups!
                .Select(m => m.GetType().Name));
            logger.LogWarning("Some modifications could not be applied: {Modifications}. " +
                              "It could cause problem when printing the job.", notModifiedHeaders);

            return previousBuffer;
        }

        /// <summary>
        /// With no held bytes, the input array itself is returned without copying.
        /// </summary>
        private byte[] MergeWithPreviousBuffer(byte[] inputBuffer)
        {
            byte[] buffer;
            if (previousBuffer.Length > 0)
            {
                buffer = new byte[previousBuffer.Length + inputBuffer.Length];
                Buffer.BlockCopy(previousBuffer, 0, buffer, 0, previousBuffer.Length);
                Buffer.BlockCopy(inputBuffer, 0, buffer, previousBuffer.Length, inputBuffer.Length);
            }
            else
            {
                buffer = inputBuffer;
            }

            return buffer;
        }

        private void ModifyLine(byte[] buffer, int position, int endOfLinePosition, List<byte[]> outputBuffers)
        {
            var lineLength = endOfLinePosition - position + 1;
            var line = Encoding.UTF8.GetString(buffer, position, lineLength);

            // Each group whose insertion prefix starts this line first emits the substitutions of
            // its remaining flagged modifications, placed before the line, and is then dropped, so
            // its patterns are only matched on earlier lines. ToArray takes a snapshot so groups
            // can be removed inside the loop.
            foreach (var headerModificationGroup in headerModificationGroups!
                .Where(g => line.StartsWith(g.InsertionLinePrefix))
                .ToArray())
            {
                var substitution = string.Concat(headerModificationGroup.Modifications
                    .Where(m => m.AddWhenNotFoundBeforeInsertionLine)
                    .Select(m => m.Substitution));
                var bytes = request!.Printer.JobEncoding.GetBytes(substitution);
                outputBuffers.Add(bytes);

                headerModificationGroups.Remove(headerModificationGroup);
            }

            // At most one modification rewrites a line, from the first group that has a match; if
            // nothing matches, the original bytes are copied unchanged.
            if (headerModificationGroups.FirstOrDefault(g => TryModifyLine(line, g, outputBuffers)) == null)
            {
                outputBuffers.Add(buffer.SubArray(position, lineLength));
            }
        }

        private bool TryModifyLine(string line, IHeaderModificationGroup headerModificationGroup, List<byte[]> outputBuffers)
        {
            // Modifications with an empty pattern are never matched here and can only take effect
            // through insertion.
            var headerModification = headerModificationGroup.Modifications
                .FirstOrDefault(m => !string.IsNullOrEmpty(m.Pattern) && Regex.IsMatch(line, m.Pattern, regexOptions));
            if (headerModification == null)
            {
                return false;
            }

            // The escaped substitution keeps '$' in values literal. The applied modification is
            // removed, and a group left empty is dropped, so it never triggers an insertion.
            var replacedLine = Regex.Replace(line, headerModification.Pattern, headerModification.ReplaceableSubstitution, regexOptions);
            var bytes = request!.Printer.JobEncoding.GetBytes(replacedLine);
            outputBuffers.Add(bytes);
            headerModificationGroup.Modifications.Remove(headerModification);

            if (!headerModificationGroup.Modifications.Any())
            {
                headerModificationGroups!.Remove(headerModificationGroup);
            }

            return true;
        }

        private byte[] GetFinalBuffer(List<byte[]> outputBuffers, byte[] buffer, int position)
        {
            var restOfLength = buffer.Length - position;
            // Once all groups are done, the tail is passed on now; otherwise it is held for the
            // next chunk.
            if (!headerModificationGroups!.Any() && restOfLength > 0)
            {
                outputBuffers.Add(buffer.SubArray(position, restOfLength));
                previousBuffer = new byte[0];
            }
            else
            {
                previousBuffer = restOfLength > 0
                    ? buffer.SubArray(position, restOfLength)
                    : new byte[0];
            }

            var outputBuffer = new byte[outputBuffers.Sum(outputBuffer => outputBuffer.Length)];
            var currentPosition = 0;

            foreach (var modification in outputBuffers)
            {
                System.Buffer.BlockCopy(modification, 0, outputBuffer, currentPosition, modification.Length);
                currentPosition += modification.Length;
            }

            return outputBuffer;
        }
    }
}
