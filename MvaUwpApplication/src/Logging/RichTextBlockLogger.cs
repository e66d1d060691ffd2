/*
 * Shows log messages in a RichTextBlock, one coloured paragraph per message, and trims the oldest
 * paragraphs when the count passes a limit. LogAsync drops messages of severity None. For any
 * other message it takes a one-slot semaphore, increments the counter, trims if needed, appends
 * the line and scrolls to the end. Each change to the controls runs through the main window's
 * CoreDispatcher, because XAML elements may only be touched on their UI thread. Each dispatch is
 * awaited, so the steps finish in order.
 */
using MvaAppShared.Logging;
using Ninject;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

namespace MvaUwpApplication.Logging
{
    public class RichTextBlockLogger : ILogger
    {
        private readonly CoreDispatcher _coreDispatcher;
        private readonly RichTextBlock _richTextBlock;
        private readonly ScrollViewer _scrollViewer;
        private int _messageCounter;
        /// <summary>
        /// This is the upper bound on shown messages; each trim removes a fifth of it, which is 40
        /// paragraphs.
        /// </summary>
        private readonly int _maxMessageCount = 200;
        /// <summary>
        /// LoggerService calls LogAsync from several tasks at once; one message is handled at a
        /// time, so the counter and the trims stay in step.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);


        public RichTextBlockLogger([Named("MainWindowCoreDispatcher")] CoreDispatcher dispatcher, [Named("LoggerRichTextBlock")] RichTextBlock richTextBlock, [Named("LoggerScrollViewer")] ScrollViewer scrollViewer)
        {
            this._coreDispatcher = dispatcher;
            this._richTextBlock = richTextBlock;
            this._scrollViewer = scrollViewer;
        }

        public async Task LogAsync(LogMessage message)
        {
            // Messages of severity None return here, before the semaphore is taken, and are never
            // counted.
            if (message.Severity != MessageSeverity.None)
            {
                await this._semaphore.WaitAsync();
                try
                {
                    this._messageCounter++;

                    // On the first pass, the 201st shown message raises the counter to 201. Forty
                    // of the 200 paragraphs are removed, the counter is set to the 160 that
                    // remain, and the new line brings the block to 161.
                    if (this._messageCounter > this._maxMessageCount)
                    {
                        await this.removeBlocksAtBeginning();
                    }

                    await this.appendLine(message);
                    await this.scrollToBottom();
                }
                finally
                {
                    this._semaphore.Release();
                }
            }
        }

        private async Task removeBlocksAtBeginning()
        {
            int blocksCount = 0;
            await this._coreDispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                blocksCount = this._richTextBlock.Blocks.Count;
                // Math.Min stops RemoveAt(0) from running past the end of a list shorter than 40
                // blocks.
                for (int i = 0; i < Math.Min(blocksCount, this._maxMessageCount / 5); i++)
                {
                    this._richTextBlock.Blocks.RemoveAt(0);
                }
                // The count is read again after the removals, so the counter follows what the
                // control actually holds, not what was logged.
                blocksCount = this._richTextBlock.Blocks.Count;
            });
            // This runs only after the awaited dispatch has finished, so blocksCount already holds
            // the count taken after the removals.
            this._messageCounter = blocksCount;
        }

        private async Task scrollToBottom()
        {
            if (this._scrollViewer != null)
            {
                await this._coreDispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    // UpdateLayout runs first so the scroll extent includes the paragraph just
                    // added. The vertical offset of double.MaxValue is clamped to the bottom, at
                    // zoom 1.
                    this._scrollViewer.UpdateLayout();
                    this._scrollViewer.ChangeView(0, double.MaxValue, 1.0f);
                });
            }
        }

        private async Task appendLine(LogMessage message)
        {
            await this._coreDispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Paragraph paragraph = new Paragraph();
                // Each message becomes exactly one Paragraph, so the block count equals the number
                // of messages shown, which the trim relies on.
                Run run = new Run
                {
                    Foreground = new SolidColorBrush(this.getColorForMessage(message.Severity)),
                    Text = message.ToString()
                };
                paragraph.Inlines.Add(run);
                this._richTextBlock.Blocks.Add(paragraph);
            });
        }

        /// <summary>
        /// Unlisted severity values fall back to black, the same colour as Default.
        /// </summary>
        private Color getColorForMessage(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.Error:
                    return Colors.Red;
                case MessageSeverity.Default:
                    return Colors.Black;
                case MessageSeverity.Debug:
                    return Colors.MediumSlateBlue;
                case MessageSeverity.None:
                    return Colors.Silver;
                case MessageSeverity.Info:
                    return Colors.DarkGreen;
                case MessageSeverity.Warning:
                    return Colors.Orange;
                default:
                    return Colors.Black;
            }
        }
    }
}
